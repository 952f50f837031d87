namespace Iveonik.Hubble.Cultures {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(resourceMan, null))) {
                    resourceMan = new global::System.Resources.ResourceManager("Iveonik.Hubble.Cultures.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        internal static string AllItemsLabel {
            get { return ResourceManager.GetString("AllItemsLabel", resourceCulture); }
        }
        
        internal static string SearchingProcessLabel {
            get { return ResourceManager.GetString("SearchingProcessLabel", resourceCulture); }
        }
        
        internal static string SearchTextSyntaxError {
            get { return ResourceManager.GetString("SearchTextSyntaxError", resourceCulture); }
        }
        
        internal static string AscendingSortLabel {
            get { return ResourceManager.GetString("AscendingSortLabel", resourceCulture); }
        }
        
        internal static string DescendingSortLabel {
            get { return ResourceManager.GetString("DescendingSortLabel", resourceCulture); }
        }
    }
}
