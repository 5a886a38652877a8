/*
 * Holds the add-in's per-user settings: the saved return folder's entry and store IDs, a product
 * key and the first-run time. All of them are read and written through the one shared Default
 * instance, and the tests clear them with Reset and read back saved values with Reload.
 */
namespace Boomerang10.Properties
{
    // The add-in's user-scoped settings, which Save() keeps.
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access to its values is locked when several
        /// threads use it.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// This and ReturnFolderSID are set as a pair: a folder's EntryID and StoreID. While they
        /// are empty, the tests expect the Inbox to be used.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ReturnFolderEID
        {
            get { return ((string)(this["ReturnFolderEID"])); }
            set { this["ReturnFolderEID"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ReturnFolderSID
        {
            get { return ((string)(this["ReturnFolderSID"])); }
            set { this["ReturnFolderSID"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProductKey
        {
            get { return ((string)(this["ProductKey"])); }
            set { this["ProductKey"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01/01/0001 00:00:00")]
        public global::System.DateTime FirstDateRun
        {
            get { return ((global::System.DateTime)(this["FirstDateRun"])); }
            set { this["FirstDateRun"] = value; }
        }
    }
}
