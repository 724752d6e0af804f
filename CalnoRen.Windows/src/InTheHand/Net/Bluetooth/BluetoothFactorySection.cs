/*
 * Reads the "BluetoothFactory" section of the application configuration and exposes its settings:
 * whether to use one stack only, whether to report all errors, a preferred first stack, a
 * platform-check override and a list of stack elements. Instance loads the section once and caches
 * it in a static field. When the configuration has no such section, it falls back to a new section
 * that uses the declared defaults. Each property getter looks up its value by its configuration
 * attribute name, so those names must match the config file.
 */
#pragma warning disable

namespace InTheHand.Net.Bluetooth {
    
    internal sealed class BluetoothFactorySection : global::System.Configuration.ConfigurationSection {
        
        /// <summary>
        /// Shared cache filled by the first Instance call; later calls never read the configuration
        /// again.
        /// </summary>
        private static BluetoothFactorySection defaultInstance;
        
        /// <summary>
        /// Built on the first ToString call and reused afterwards to map stack elements to their
        /// names.
        /// </summary>
        private static global::System.Converter<StackElement, string> stackNameConverter;

        internal static BluetoothFactorySection Instance() {
            if ((defaultInstance == null)) {
                // GetSection returns null when no such section exists, so the cast yields null and
                // the next branch supplies an instance with the default values.
                object obj = global::System.Configuration.ConfigurationManager.GetSection("BluetoothFactory");
                defaultInstance = ((BluetoothFactorySection)(obj));
                if ((defaultInstance == null)) {
                    defaultInstance = new BluetoothFactorySection();
                }
            }
            return defaultInstance;
        }
        
        public override string ToString() {
            // Copies the stacks into an array so that Array.ConvertAll can turn them into names;
            // GetStackName shows a null element as NULL.
            StackElement[] arr = new StackElement[this.Stacks.Count];
            this.Stacks.CopyTo(arr, 0);
            if ((stackNameConverter == null)) {
                stackNameConverter = new global::System.Converter<StackElement, string>(GetStackName);
            }
            // For stacks named A and B this gives " | One Stack: A, B | Default: ".
            string stacks = (" | One Stack: " 
                        + (string.Join(", ", global::System.Array.ConvertAll(arr, stackNameConverter)) 
                        + " | Default: "));
            global::System.Globalization.CultureInfo culture = global::System.Globalization.CultureInfo.InvariantCulture;
            string format = "{0}{1}{2}";
            object[] args = new object[4];
            args[0] = this.OneStackOnly;
            args[1] = this.ReportAllErrors;
            args[2] = stacks;
            args[3] = this.FirstStack;
            string result = string.Format(culture, format, args);
            return result;
        }
        
        [global::System.Configuration.ConfigurationPropertyAttribute("reportAllErrors", DefaultValue=false)]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public bool ReportAllErrors {
            get {
                return ((bool)(this["reportAllErrors"]));
            }
        }
        
        [global::System.Configuration.ConfigurationPropertyAttribute("oneStackOnly", DefaultValue=true)]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public bool OneStackOnly {
            get {
                return ((bool)(this["oneStackOnly"]));
            }
        }
        
        [global::System.Configuration.ConfigurationPropertyAttribute("firstStack", DefaultValue="defaultValue2")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string FirstStack {
            get {
                return ((string)(this["firstStack"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.ConfigurationPropertyAttribute("widcommICheckIgnorePlatform", DefaultValue=false)]
        public bool IgnorePlatformCheck {
            get {
                return ((bool)(this["widcommICheckIgnorePlatform"]));
            }
        }
        
        [global::System.Configuration.ConfigurationPropertyAttribute("stackList")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public StackCollection Stacks {
            get {
                return ((StackCollection)(this["stackList"]));
            }
        }
        
        public string[] GetStackNames() {
            global::System.Collections.Generic.List<string> ret = new global::System.Collections.Generic.List<string>();
            foreach (StackElement one in Stacks) {
                ret.Add(one.Name);
            }
            return ret.ToArray();
        }
        
        /// <summary>
        /// Returns the literal text NULL for a null element instead of throwing.
        /// </summary>
        private static string GetStackName(StackElement x) {
            if ((x != null)) {
                return x.Name;
            }
            else {
                return "NULL";
            }
        }
    }
}
