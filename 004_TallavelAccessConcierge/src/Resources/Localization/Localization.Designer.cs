namespace Tallavel.Access.Concierge.Resources.Localization {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   The Concierge's own texts, named by its XAML through {gu:Static localization:Localization.Key}.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Localization {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Localization() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tallavel.Access.Concierge.Resources.Localization.Localization", typeof(Localization).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Action {
            get {
                return ResourceManager.GetString("Action", resourceCulture);
            }
        }

        public static string App {
            get {
                return ResourceManager.GetString("App", resourceCulture);
            }
        }

        public static string CallNumberToPage {
            get {
                return ResourceManager.GetString("CallNumberToPage", resourceCulture);
            }
        }

        public static string Communication {
            get {
                return ResourceManager.GetString("Communication", resourceCulture);
            }
        }

        public static string ContactInput {
            get {
                return ResourceManager.GetString("ContactInput", resourceCulture);
            }
        }

        public static string ContactText {
            get {
                return ResourceManager.GetString("ContactText", resourceCulture);
            }
        }

        public static string ContactType {
            get {
                return ResourceManager.GetString("ContactType", resourceCulture);
            }
        }

        public static string DirectDial {
            get {
                return ResourceManager.GetString("DirectDial", resourceCulture);
            }
        }

        public static string DisplayName {
            get {
                return ResourceManager.GetString("DisplayName", resourceCulture);
            }
        }

        public static string EntryType {
            get {
                return ResourceManager.GetString("EntryType", resourceCulture);
            }
        }

        public static string FilterAnyPlease {
            get {
                return ResourceManager.GetString("FilterAnyPlease", resourceCulture);
            }
        }

        public static string FilterConcierge {
            get {
                return ResourceManager.GetString("FilterConcierge", resourceCulture);
            }
        }

        public static string FilterDoor {
            get {
                return ResourceManager.GetString("FilterDoor", resourceCulture);
            }
        }

        public static string FilterExtern {
            get {
                return ResourceManager.GetString("FilterExtern", resourceCulture);
            }
        }

        public static string FilterGroup {
            get {
                return ResourceManager.GetString("FilterGroup", resourceCulture);
            }
        }

        public static string FilterInternal {
            get {
                return ResourceManager.GetString("FilterInternal", resourceCulture);
            }
        }

        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }

        public static string Journal {
            get {
                return ResourceManager.GetString("Journal", resourceCulture);
            }
        }

        public static string NewVoiceMails {
            get {
                return ResourceManager.GetString("NewVoiceMails", resourceCulture);
            }
        }

        public static string OldVoiceMails {
            get {
                return ResourceManager.GetString("OldVoiceMails", resourceCulture);
            }
        }

        public static string Presence {
            get {
                return ResourceManager.GetString("Presence", resourceCulture);
            }
        }

        public static string SearchIn {
            get {
                return ResourceManager.GetString("SearchIn", resourceCulture);
            }
        }

        public static string SearchText {
            get {
                return ResourceManager.GetString("SearchText", resourceCulture);
            }
        }

        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }

        public static string Settings_Favorite {
            get {
                return ResourceManager.GetString("Settings_Favorite", resourceCulture);
            }
        }

        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }

        public static string ToolTip_AddRemoveFavorite {
            get {
                return ResourceManager.GetString("ToolTip_AddRemoveFavorite", resourceCulture);
            }
        }

        public static string UserToPage {
            get {
                return ResourceManager.GetString("UserToPage", resourceCulture);
            }
        }
    }
}
