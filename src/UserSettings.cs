using System.Configuration;

namespace CalculMental
{
    /// <summary>
    /// The user's settings, kept between runs: whether the first-run question was asked and
    /// whether updates are looked for at start.
    /// </summary>
    public sealed class UserSettings : ApplicationSettingsBase
    {
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool FirstOpen
        {
            get { return (bool)this["FirstOpen"]; }
            set { this["FirstOpen"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool CheckForUpdate
        {
            get { return (bool)this["CheckForUpdate"]; }
            set { this["CheckForUpdate"] = value; }
        }
    }
}
