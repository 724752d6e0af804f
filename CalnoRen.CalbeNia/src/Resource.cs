namespace CalnoRen.CalbeNia
{
    /// <summary>
    /// Resource ids of this library as the app's build gives them (aapt). The Bluetooth UI ids have
    /// the values of CalnoRen.CalbeNia.Plot's Resource.Designer.cs; an id has one value for one name across the app.
    /// </summary>
    public partial class Resource
    {
        public partial class Id
        {
            public const int button_scan = 0x7f040000;
            public const int new_devices = 0x7f040001;
            public const int paired_devices = 0x7f040002;
            public const int scan = 0x7f040003;
            public const int title_new_devices = 0x7f040004;
            public const int title_paired_devices = 0x7f040005;
        }

        public partial class Layout
        {
            public const int device_list = 0x7f050000;
            public const int device_name = 0x7f050001;
        }

        public partial class Menu
        {
            public const int bluetooth_option_menu = 0x7f060000;
        }

        public partial class String
        {
            public const int bt_not_enabled_leaving = 0x7f070000;
            public const int none_found = 0x7f070004;
            public const int none_paired = 0x7f070005;
            public const int scanning = 0x7f070007;
            public const int select_device = 0x7f070008;
            public const int bt_Not_supported = 0x7f07000f;
        }

        public partial class Styleable
        {
            public static int[] AutoScaleTextView = new int[] { 0x7f010001 };
            public const int AutoScaleTextView_minTextSize = 0;
        }
    }
}
