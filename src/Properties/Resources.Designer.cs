namespace LecStore.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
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
        
        internal static string Export_tips_1 {
            get {
                return ResourceManager.GetString("Export_tips_1");
            }
        }
        
        internal static string Export_tips_2 {
            get {
                return ResourceManager.GetString("Export_tips_2");
            }
        }
        
        internal static string Export_tips_3 {
            get {
                return ResourceManager.GetString("Export_tips_3");
            }
        }
        
        internal static string Export_tips_4 {
            get {
                return ResourceManager.GetString("Export_tips_4");
            }
        }
        
        internal static string Export_tips_5 {
            get {
                return ResourceManager.GetString("Export_tips_5");
            }
        }
        
        internal static string Export_tips_6 {
            get {
                return ResourceManager.GetString("Export_tips_6");
            }
        }
        
        internal static string Export_tips_7 {
            get {
                return ResourceManager.GetString("Export_tips_7");
            }
        }
        
        internal static string Export_tips_8 {
            get {
                return ResourceManager.GetString("Export_tips_8");
            }
        }
        
        internal static string Export_tips_9 {
            get {
                return ResourceManager.GetString("Export_tips_9");
            }
        }
        
        internal static string Export_tips_10 {
            get {
                return ResourceManager.GetString("Export_tips_10");
            }
        }
        
        internal static string Export_tips_11 {
            get {
                return ResourceManager.GetString("Export_tips_11");
            }
        }
        
        internal static string Export_tips_12 {
            get {
                return ResourceManager.GetString("Export_tips_12");
            }
        }
        
        internal static string Export_tips_13 {
            get {
                return ResourceManager.GetString("Export_tips_13");
            }
        }
        
        internal static string Export_tips_14 {
            get {
                return ResourceManager.GetString("Export_tips_14");
            }
        }
        
        internal static string Export_tips_15 {
            get {
                return ResourceManager.GetString("Export_tips_15");
            }
        }
        
        internal static string Export_tips_16 {
            get {
                return ResourceManager.GetString("Export_tips_16");
            }
        }
    }
}
