namespace DSATray.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DSATray.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого типа класса ресурса со строгой типизацией.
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
        
        /// <summary>
        ///   Looks up a localized string similar to Get the latest drivers.
        /// </summary>
        public static string CheckForNewDrivers {
            get {
                return ResourceManager.GetString("CheckForNewDrivers", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to show drivers and support options..
        /// </summary>
        public static string ContextMenuFailure {
            get {
                return ResourceManager.GetString("ContextMenuFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit.
        /// </summary>
        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized System.Drawing.Icon similar to (Icon).
        /// </summary>
        public static System.Drawing.Icon FolderDialogFormIcon {
            get {
                object obj = ResourceManager.GetObject("FolderDialogFormIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frequently Asked Questions.
        /// </summary>
        public static string FrequentlyAskedQuestions {
            get {
                return ResourceManager.GetString("FrequentlyAskedQuestions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get Support.
        /// </summary>
        public static string GetSupport {
            get {
                return ResourceManager.GetString("GetSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}{1} is updating now.  This can take several minutes for a system reboot depending on the updates. Please wait..
        /// </summary>
        public static string NotificationBodyUpdate {
            get {
                return ResourceManager.GetString("NotificationBodyUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} updates are available. Start the scan for important driver, firmware, BIOS, and application updates..
        /// </summary>
        public static string NotificationBodyUpdates {
            get {
                return ResourceManager.GetString("NotificationBodyUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start the scan.
        /// </summary>
        public static string NotificationButtonText {
            get {
                return ResourceManager.GetString("NotificationButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to We strongly recommend restarting your computer to complete the updates..
        /// </summary>
        public static string NotificationRebootBody {
            get {
                return ResourceManager.GetString("NotificationRebootBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restart your computer to complete the updates..
        /// </summary>
        public static string NotificationRebootTitle {
            get {
                return ResourceManager.GetString("NotificationRebootTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Driver and software updates available.
        /// </summary>
        public static string NotificationTitle {
            get {
                return ResourceManager.GetString("NotificationTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a folder.
        /// </summary>
        public static string PleaseSelectFolder {
            get {
                return ResourceManager.GetString("PleaseSelectFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opt In to the Customer Improvement Program.
        /// </summary>
        public static string ProductImprovementOptIn {
            get {
                return ResourceManager.GetString("ProductImprovementOptIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to communicate with the update service..
        /// </summary>
        public static string ServiceCommunicationFailure {
            get {
                return ResourceManager.GetString("ServiceCommunicationFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Update is available. Right-click for details.
        /// </summary>
        public static string ToolTipText1Update {
            get {
                return ResourceManager.GetString("ToolTipText1Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the product title.
        /// </summary>
        public static string ToolTipTextTitle {
            get {
                return ResourceManager.GetString("ToolTipTextTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Updates are available. Right-click for details.
        /// </summary>
        public static string ToolTipTextUpdates {
            get {
                return ResourceManager.GetString("ToolTipTextUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This computer is up to date.
        /// </summary>
        public static string ToolTipTextUpToDate {
            get {
                return ResourceManager.GetString("ToolTipTextUpToDate", resourceCulture);
            }
        }
    }
}
