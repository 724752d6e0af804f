#pragma warning disable 1591

namespace CalnoRen.CalbeNia.Plot {
	
	
	/// <summary>Auto-generated class that holds resource IDs.</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Attribute {
			
			// aapt resource value: 0x7f010000
			public static int autoScaleTextStyleView = 2130771968;
			
			// aapt resource value: 0x7f010001
			public static int minTextSize = 2130771969;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f020000
			public static int background_grey = 2130837504;
			
			// aapt resource value: 0x7f020001
			public static int background_lightgrey = 2130837505;
			
			// aapt resource value: 0x7f020002
			public static int background_lightgrey_down = 2130837506;
			
			// aapt resource value: 0x7f020003
			public static int black = 2130837507;
			
			// aapt resource value: 0x7f020004
			public static int calnorenblue = 2130837508;
			
			// aapt resource value: 0x7f020005
			public static int white = 2130837509;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f030000
			public static int ic_menu_connect = 2130903040;
			
			// aapt resource value: 0x7f030001
			public static int ic_menu_connected = 2130903041;
			
			// aapt resource value: 0x7f030002
			public static int pstouch_button = 2130903042;
			
			// aapt resource value: 0x7f030003
			public static int pstouch_button_container = 2130903043;
			
			// aapt resource value: 0x7f030004
			public static int triangle = 2130903044;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f040000
			public static int button_scan = 2130968576;
			
			// aapt resource value: 0x7f040001
			public static int new_devices = 2130968577;
			
			// aapt resource value: 0x7f040002
			public static int paired_devices = 2130968578;
			
			// aapt resource value: 0x7f040003
			public static int scan = 2130968579;
			
			// aapt resource value: 0x7f040004
			public static int title_new_devices = 2130968580;
			
			// aapt resource value: 0x7f040005
			public static int title_paired_devices = 2130968581;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f050000
			public static int device_list = 2131034112;
			
			// aapt resource value: 0x7f050001
			public static int device_name = 2131034113;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
		
		public partial class Menu {
			
			// aapt resource value: 0x7f060000
			public static int bluetooth_option_menu = 2131099648;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f070000
			public static int bt_not_enabled_leaving = 2131165184;
			
			// aapt resource value: 0x7f070001
			public static int button_scan = 2131165185;
			
			// aapt resource value: 0x7f070002
			public static int connect = 2131165186;
			
			// aapt resource value: 0x7f070003
			public static int discoverable = 2131165187;
			
			// aapt resource value: 0x7f070004
			public static int none_found = 2131165188;
			
			// aapt resource value: 0x7f070005
			public static int none_paired = 2131165189;
			
			// aapt resource value: 0x7f070006
			public static int not_connected = 2131165190;
			
			// aapt resource value: 0x7f070007
			public static int scanning = 2131165191;
			
			// aapt resource value: 0x7f070008
			public static int select_device = 2131165192;
			
			// aapt resource value: 0x7f070009
			public static int send = 2131165193;
			
			// aapt resource value: 0x7f07000a
			public static int title_connected_to = 2131165194;
			
			// aapt resource value: 0x7f07000b
			public static int title_connecting = 2131165195;
			
			// aapt resource value: 0x7f07000c
			public static int title_not_connected = 2131165196;
			
			// aapt resource value: 0x7f07000d
			public static int title_other_devices = 2131165197;
			
			// aapt resource value: 0x7f07000e
			public static int title_paired_devices = 2131165198;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
		
		public partial class Style {
			
			// aapt resource value: 0x7f080000
			public static int BlueToothTheme = 2131230720;
			
			// aapt resource value: 0x7f080001
			public static int BlueToothTheme_ButtonStyle = 2131230721;
			
			// aapt resource value: 0x7f080002
			public static int BlueToothTheme_ListViewStyle = 2131230722;
			
			// aapt resource value: 0x7f080003
			public static int BlueToothTheme_TextStyle = 2131230723;
			
			// aapt resource value: 0x7f080004
			public static int BlueToothTheme_TitleTextStyle = 2131230724;
			
			// aapt resource value: 0x7f080005
			public static int BlueToothTheme_WindowTitleBackground = 2131230725;
			
			// aapt resource value: 0x7f080006
			public static int BlueToothTheme_WindowTitleStyle = 2131230726;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
		
		public partial class Styleable {
			
			// aapt resource value: { 0x7f010001 }
			public static int[] AutoScaleTextView = new int[] {
				2130771969};
			
			// aapt resource value: 0
			public static int AutoScaleTextView_minTextSize = 0;
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
	}
}
#pragma warning restore 1591
