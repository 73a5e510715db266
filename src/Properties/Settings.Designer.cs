namespace zalrador.Properties
{
    /// <summary>
    /// The settings of Settings.settings: the window places (user scope) and the presence service's
    /// addresses (application scope, in zalrador.exe.config).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool done_invite
        {
            get { return ((bool)(this["done_invite"])); }
            set { this["done_invite"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100, 100")]
        public global::System.Drawing.Point main_location
        {
            get { return ((global::System.Drawing.Point)(this["main_location"])); }
            set { this["main_location"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Size main_size
        {
            get { return ((global::System.Drawing.Size)(this["main_size"])); }
            set { this["main_size"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50, 50")]
        public global::System.Drawing.Point read_location
        {
            get { return ((global::System.Drawing.Point)(this["read_location"])); }
            set { this["read_location"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Size read_size
        {
            get { return ((global::System.Drawing.Size)(this["read_size"])); }
            set { this["read_size"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public int read_panel
        {
            get { return ((int)(this["read_panel"])); }
            set { this["read_panel"] = value; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://svr.synoren.com")]
        public string presence_server
        {
            get { return ((string)(this["presence_server"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://version.example/yesversion.dat")]
        public string version_url
        {
            get { return ((string)(this["version_url"])); }
        }
    }
}
