/*
 * Adds two things to the mutex-based startup environment: a local user root folder and a logger
 * that writes into the migration folder. It also checks the current-user registry to see whether
 * the product has ever been started. BuildEnvironment calls the base build first, and only then
 * reads ProductRegRootKey and MigrationFolder.
 */
using Microsoft.Win32;
using Autodesk.AutoCAD.ValraTro;
using Autodesk.AutoCAD.ImportExportSettings;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ResetSettings
{
    public class ResetSettingsStartupEnvironment : MutexStartupEnvironment
    {
        public string LocalUserRootFolder
        {
            get;
            protected set;
        }
        
        public ResetSettingsLogger Logger
        {
            get;
            protected set;
        }
        
        public override void BuildEnvironment()
        {
            base.BuildEnvironment();
            this.LocalUserRootFolder = MigUtil.GetLocalRootFolder(ProductRegRootKey);
            this.Logger = new ResetSettingsLogger(MigrationFolder);
        }


        /// <summary>
        /// Returns true only when all of these hold: the root key exists, it opens under
        /// HKEY_CURRENT_USER after StripWOWFromCURegKey rewrites it, and it has a MiniDump subkey
        /// with a SessionStartCount value. Any missing step returns false.
        /// </summary>
        public bool ProductHasBeenRun
        {
            get
            {
                if (!this.ProductRegRootKeyExists)
                {
                    return false;
                }

                string theKey = MigUtil.StripWOWFromCURegKey(ProductRegRootKey);

                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(theKey))
                {
                    if (!MigUtil.Verify(null != regKey))
                        return false;

                    RegistryKey miniDumpKey = regKey.OpenSubKey(@"MiniDump");

                    // The MiniDump subkey is opened outside the using block, so the finally
                    // disposes it on every exit path.
                    try
                    {
                        if (miniDumpKey == null || miniDumpKey.GetValue("SessionStartCount") == null)
                            return false;
                    }
                    finally
                    {
                        if (null != miniDumpKey)
                        {
                            miniDumpKey.Dispose();
                        }
                    }
                }

                return true;
            }
        }
    }
}
