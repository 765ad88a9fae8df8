namespace SyreTor.Localization.Resources {
    // The resource class of the Labels enum; Localizer reads its texts by key through ResourceManager.
    public class LabelResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal LabelResources() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created on first access and reused after.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the embedded resource's full name, namespace
                    // included, or lookups fail.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SyreTor.Localization.Resources.LabelResources", typeof(LabelResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
