namespace LecStore.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("LecStore.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Export_tips_1 {
            get {
                return ResourceManager.GetString("Export_tips_1", resourceCulture);
            }
        }
        
        internal static string Export_tips_2 {
            get {
                return ResourceManager.GetString("Export_tips_2", resourceCulture);
            }
        }
        
        internal static string Export_tips_3 {
            get {
                return ResourceManager.GetString("Export_tips_3", resourceCulture);
            }
        }
        
        internal static string Export_tips_4 {
            get {
                return ResourceManager.GetString("Export_tips_4", resourceCulture);
            }
        }
        
        internal static string Export_tips_5 {
            get {
                return ResourceManager.GetString("Export_tips_5", resourceCulture);
            }
        }
        
        internal static string Export_tips_6 {
            get {
                return ResourceManager.GetString("Export_tips_6", resourceCulture);
            }
        }
        
        internal static string Export_tips_7 {
            get {
                return ResourceManager.GetString("Export_tips_7", resourceCulture);
            }
        }
        
        internal static string Export_tips_8 {
            get {
                return ResourceManager.GetString("Export_tips_8", resourceCulture);
            }
        }
        
        internal static string Export_tips_9 {
            get {
                return ResourceManager.GetString("Export_tips_9", resourceCulture);
            }
        }
        
        internal static string Export_tips_10 {
            get {
                return ResourceManager.GetString("Export_tips_10", resourceCulture);
            }
        }
        
        internal static string Export_tips_11 {
            get {
                return ResourceManager.GetString("Export_tips_11", resourceCulture);
            }
        }
        
        internal static string Export_tips_12 {
            get {
                return ResourceManager.GetString("Export_tips_12", resourceCulture);
            }
        }
        
        internal static string Export_tips_13 {
            get {
                return ResourceManager.GetString("Export_tips_13", resourceCulture);
            }
        }
        
        internal static string Export_tips_14 {
            get {
                return ResourceManager.GetString("Export_tips_14", resourceCulture);
            }
        }
        
        internal static string Export_tips_15 {
            get {
                return ResourceManager.GetString("Export_tips_15", resourceCulture);
            }
        }
        
        internal static string Export_tips_16 {
            get {
                return ResourceManager.GetString("Export_tips_16", resourceCulture);
            }
        }
    }
}
