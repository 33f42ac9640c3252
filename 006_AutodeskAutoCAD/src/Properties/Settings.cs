/*
 * The settings program's user settings (written for the build; defined nowhere else): the folders the
 * export and import file dialogs start in.
 */
using System.Configuration;

namespace Autodesk.AutoCAD.ValraTro.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ExportInitialDirectory
        {
            get { return (string)this["ExportInitialDirectory"]; }
            set { this["ExportInitialDirectory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ImportInitialDirectory
        {
            get { return (string)this["ImportInitialDirectory"]; }
            set { this["ImportInitialDirectory"] = value; }
        }
    }
}
