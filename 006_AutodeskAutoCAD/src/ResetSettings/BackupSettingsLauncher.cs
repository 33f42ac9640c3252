using System;
using System.IO;
using Autodesk.AutoCAD.ValraTro;
using Autodesk.AutoCAD.CustomMigrator;
using Autodesk.AutoCAD.ImportExportSettings;
using Autodesk.AutoCAD.ResetSettings;
using System.Collections.Specialized;

namespace Autodesk.AutoCAD.ResetSettings
{
    /// <summary>
    /// Backs up the local and roaming settings folders into a zip before a reset, skipping files
    /// listed in ExcludedFiles.
    /// </summary>
    class BackupSettingsLauncher : ExportSettingsLauncher
    {
        /////////////////////////////////////////////////////////////////////////
        // From ExportSettingsConfig.cs/BackupSettingsConfig
        internal ResetSettingsStartupEnvironment ResetSettingsEnv { get; set; }
        internal ResetSettingsTaskDlgUtil TaskDlgUtil { get; set; }

        /// <summary>
        /// We don't follow the standard(which also makes our life much easier if we can) of using
        /// "include" extenion: some of the files(eg mnr) do not have a "include" extension.        
        /// </summary>
        static StringDictionary ExcludedFiles { get; set; }
        /// <summary>
        /// Keys are lowercase-compared file names or extensions with the dot; entries go in once
        /// per type load, and the repeated "migration.xsl" relies on SafeAdd.
        /// </summary>
        static BackupSettingsLauncher()
        {
            ExcludedFiles = new StringDictionary();

            // The spelling here is the key that gets matched, so only a file with exactly this
            // name is skipped.
            ExcludedFiles.SafeAdd("ResetSettiings.xml", string.Empty);
            ExcludedFiles.SafeAdd("migration.xsl", string.Empty);
            ExcludedFiles.SafeAdd("BackupSettings.xml", string.Empty);
            ExcludedFiles.SafeAdd("BackupSettings.log", string.Empty);
            ExcludedFiles.SafeAdd("migration.xsl", string.Empty);
            ExcludedFiles.SafeAdd("migrationdatafile.xml", string.Empty);
            ExcludedFiles.SafeAdd(".tmp", string.Empty);
            ExcludedFiles.SafeAdd(".err", string.Empty);
            ExcludedFiles.SafeAdd(".cache", string.Empty);
            ExcludedFiles.SafeAdd("support.cdc", string.Empty);
            ExcludedFiles.SafeAdd(".cfg", string.Empty);
            ExcludedFiles.SafeAdd(".dhlp", string.Empty);
            ExcludedFiles.SafeAdd(".mnr", string.Empty); //could be generated with resbuf
        }
        /////////////////////////////////////////////////////////////////////////
               
        public BackupSettingsLauncher(ResetSettingsStartupEnvironment resetSettingsEnv, ResetSettingsTaskDlgUtil taskDlgUtil)
            : base(false)
        {
            ResetSettingsEnv = resetSettingsEnv;
            TaskDlgUtil = taskDlgUtil;
        }

        protected override void OnStartUpEnvironmentBuilt()
        {            
            base.OnStartUpEnvironmentBuilt();

            // We need to override the finishmessagebox. Since BackupSettingsConfig
            //  derived from ResetSettingsStartupEnvironment, it fits(sort of) our needs
            //  Currently the only thing we override is the Logger implementation
            //  and when we instantite BackupSettingsConfig, we'll fill the rest of the values
            var importExportSettingsEnv = this.StartupEnv as ImportExportSettingsStartupEnvironment;
            if (importExportSettingsEnv != null)
            {
                // Swapped in only when the environment is an import/export one; otherwise the base
                // logger stays.
                importExportSettingsEnv.Logger = new BackupSettingsLogger(this.StartupEnv.MigrationFolder);
            }
        }

        protected override bool AskForIncludeNetworkedFilesOption()
        {
            // We do not allow user to control this. 
            // Tempoary settings in the network(behave like read-only) is working
            // kind of strange when we use a ~ or $ at the end of the file name. 
            // We tried but no luck solving or confirming the issue. Just say no
            // for backup local settings. User should not worry about their network
            // settings will be deleted in this way, since there's already many 
            // safe check mechanism in migrator.
            // The correct way of getting network settings would be profile.
            IncludeNetworkFiles = false;
            // Network files are always left out and the option prompt always counts as answered.
            return true;
        }

        protected override bool AskForExportedZIPFileName(string dialogTitleOverride)
        {
            bool nameOk = false;
            // Loops until the user picks a location outside both settings roots, since the archive
            // would otherwise sit inside folders being backed up and reset; cancelling returns
            // false.
            while (!nameOk)
            {
                if (!base.AskForExportedZIPFileName(LocalResources.GetString("BACKUP_SETTINGS_TITLE")))
                    return false;

                nameOk = true;
                var expandedStrings = new string[]{ResetSettingsEnv.RoamingRootFolder, ResetSettingsEnv.LocalUserRootFolder};
                foreach (string expandedStr in expandedStrings)
                {
                    // Plain prefix check, case-insensitive: a sibling folder whose name starts
                    // with a root's path is also refused.
                    if (ExportedZIPFileName.StartsWith(expandedStr, StringComparison.InvariantCultureIgnoreCase))
                    {
                        nameOk = false;
                        break;
                    }
                }

                if (!nameOk)
                    TaskDlgUtil.ShowFilesSelectDifferentFolderDialog();
            }

            return true;
        }

        protected override void AddLooseFilesToZip()
        {            
            string[] folders = new string[]{ResetSettingsEnv.LocalUserRootFolder, ResetSettingsEnv.RoamingRootFolder};

            foreach (string folder in folders)
            {
                // Always skipped for network folders, since IncludeNetworkFiles is forced to
                // false.
                if (!IncludeNetworkFiles && MigUtil.IsNetworkPath(folder))
                    continue;

                // Recursive; an inaccessible subfolder makes GetFiles throw and stops the whole
                // backup.
                string[] files = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories);

                foreach (string file in files)
                {
                    // Files under the customization sync folder are left out of the archive.
                    if (file.StartsWith(StartupEnv.CustomizationSyncFolder, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    // Both lookups lower-case the key, matching the lowercase entries in
                    // ExcludedFiles.
                    string extension = Path.GetExtension(file).ToLower();
                    string fileName = Path.GetFileName(file).ToLower();
                    if (ExcludedFiles.ContainsKey(extension) || ExcludedFiles.ContainsKey(fileName))
                        continue;

                    FileInfo fi = new FileInfo(file);
                    // Empty files are not archived.
                    if (fi.Length <= 0)
                        continue;

                    // A zero return is treated as a successful add, and only then is the file
                    // recorded as loose.
                    if (StartupEnv.ThisProduct.zipInt.addFileToZip(file) == 0)
                    {
                        //this part is kind of hack. We want to record the file to the migdatafile.xml file
                        //  since usually the file gets into the zipfile through some other means
                        //  the companion file is to zip internal resbuf, which needs the loose file
                        //  in migdatafile.xml in order to find it when packing/unpacking files into
                        //  internal resbuf. We want to keep the flexibility of not having to record
                        //  all files here since the Util.AddFileToZip already does that. This is just
                        //  to cover the addition of that extra things that's needed.
                        StartupEnv.ThisProduct.dataFile.LooseFiles.Add(file);
                    }
                }
            }            
        }

        /// <summary>
        /// Left empty so the backup shows no finish message of its own.
        /// </summary>
        protected override void ShowSuccessMessageToUser()
        {
        }

        protected override void ShowFailureMessageToUser(SystemException ex)
        {            
        }
    }

    // extends VerticalMigratorManager with ResetSettingsLauncher.
    // since verticalmigratormanager itself doesn't know of the existence of base class-ResetSettingsLauncher
    // this is a way to overcome not touching vertical migratormanager while at the same time
    // grabbing the instance of the launcher for our own purpose.
    internal static class VerticalMigratorManagerExtensionMethods
    {
        public static ResetSettingsLauncher GetResetSettingsLauncher(this VerticalMigratorManager verMgr)
        {
            object retVal = null;
            // The launcher comes back through a ref parameter; anything not a
            // ResetSettingsLauncher gives null.
            verMgr.CallVerticalMigration(VerticalMigratorManager.AXN_GET_RESETSETTINGS_LAUNCHER, null, ref retVal);
            return retVal as ResetSettingsLauncher;
        }
    }

}
