// The Settings.settings / Settings.Designer.cs pair the code reads: WinForms settings kept by
// ApplicationSettingsBase, the user-scoped ones written to user.config by Save().
namespace EvveRo.Properties {

    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Terms text of the About tab; "[Client Name]" in it is replaced by the entity name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string txDoc_About {
            get {
                return ((string)(this["txDoc_About"]));
            }
            set {
                this["txDoc_About"] = value;
            }
        }

        /// <summary>
        /// The agreement text; while it is empty the licence dialog is shown.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string txDoc_IAgree {
            get {
                return ((string)(this["txDoc_IAgree"]));
            }
            set {
                this["txDoc_IAgree"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string vEntity_EntityID {
            get {
                return ((string)(this["vEntity_EntityID"]));
            }
            set {
                this["vEntity_EntityID"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int changeDataSource {
            get {
                return ((int)(this["changeDataSource"]));
            }
            set {
                this["changeDataSource"] = value;
            }
        }

        /// <summary>
        /// Encrypted service addresses read by RENBELIXCrypto.ReadSection. None are held here, so
        /// every section reads as empty.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string cypherInfo {
            get {
                return ((string)(this["cypherInfo"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PelvoTor ETL Plus")]
        public string gAppCnstETLProdNam {
            get {
                return ((string)(this["gAppCnstETLProdNam"]));
            }
        }
    }
}
