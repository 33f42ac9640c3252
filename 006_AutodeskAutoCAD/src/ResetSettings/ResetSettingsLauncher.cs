using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Forms;
using Autodesk.AutoCAD.ValraTro;
using Autodesk.AutoCAD.ImportExportSettings;
using Autodesk.AutoCAD.Customization;
using System.IO.Compression;
using System.Collections.Generic;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ResetSettings
{
    /// <summary>
    /// Launcher that optionally backs up, then deletes the product's current-user registry branch
    /// and profile folders, then restarts the product.
    /// </summary>
    public class ResetSettingsLauncher : FeatureLauncher
    {
        #region Protected (Launcher Routine)

        /// <summary>
        /// Stops before any dialog about backup when the product is running or has never run, so
        /// nothing is touched in those cases.
        /// </summary>
        protected override bool CheckPrerequisite()
        {
            // Must run first: the prerequisite dialogs below read FeatureName and ProductName from
            // the dialog dictionary. Calling it twice would throw, since Dictionary.Add rejects
            // duplicate keys.
            InitTaskDialogUtil();

            if (this.StartupEnv.ProductIsRunning)
            {
                TaskDlgUtil.ShowProductInRunningDialog();
                return false;
            }

            if (!this.StartupEnv.ProductHasBeenRun)
            {
                TaskDlgUtil.ShowNoSettingToResetDialog();
                return false;
            }

            return true;
        }

        protected override void OnStartUpEnvironmentBuilt()
        {
            base.OnStartUpEnvironmentBuilt();
            // LogHelper wraps the logger built with the environment, so it cannot be created in
            // the constructor.
            LogHelper = new LogHelper(this.StartupEnv.Logger);
        }

        /// <summary>
        /// Cancel, a cancelled backup and a declined failed backup all return Succeeded; only an
        /// unexpected dialog result returns Failed.
        /// </summary>
        protected override LaunchResult LaunchImp()
        {
            try
            {
                // Every path through the try ends in the finally below, which finalizes the log
                // even when it was already finalized before ViewLog.
                StartupEnv.Logger.LogXMLInitialize();

                LogHelper.LogUsage("ResetSettings");
                LogHelper.LogStartSection(LogSection.ResetSettingsInit);
                LogHelper.LogGeneralInfo(LocalResources.GetString("RS_LOG_HEADER_1"),StartupEnv.ProductName, MigUtil.GetExecutingAssemblyFileVersion());
                LogHelper.LogGeneralInfo(LocalResources.GetString("RS_LOG_HEADER_2"), DateTime.Now.ToString());
                LogHelper.LogGeneralInfo(LocalResources.GetString("RS_LOG_HEADER_3"),StartupEnv.ProductName);
                LogHelper.LogEndSection();

                // Request for backup
                ResetSettingsTaskDlgUtil.ExitOption result = TaskDlgUtil.ShowRequestForBackupDialog();
                LogHelper.LogMessage("User selected: {0}.", result.ToString());
                switch (result)
                {
                    case ResetSettingsTaskDlgUtil.ExitOption.Cancel:
                        return LaunchResult.Succeeded;

                    case ResetSettingsTaskDlgUtil.ExitOption.Backup:
                        if (!BackupUserSettings())
                        {
                            return LaunchResult.Succeeded;
                        }
                        break;

                    case ResetSettingsTaskDlgUtil.ExitOption.NoBackup:
                        break;

                    // Any other dialog value, such as closing with an unmapped button, is treated
                    // as a failure and nothing is deleted.
                    default:
                        return LaunchResult.Failed;
                }
                
                // Registry deletion failure makes this false; undeletable files still count as
                // success but set FilesNotAllDeleted.
                if (WipeOutUserSettings())
                {
                    if(FilesNotAllDeleted)
                    {
                        if (TaskDlgUtil.ShowFilesNotDeletedDialog() == ResetSettingsTaskDlgUtil.ExitOption.Yes)
                        {
                            this.LogHelper.LogMessage("Reset Settings succeeded but not all files deleted and user chooses to view the log!");
                            // The log is finalized before viewing so the viewer sees complete XML.
                            this.StartupEnv.Logger.LogXMLFinalize();
                            ViewLog();
                        }
                        else
                        {
                            this.LogHelper.LogMessage("Reset Settings succeeded but not all files deleted and user doesn't want to view the log!");
                        }
                    }
                    else
                    {
                        // reset succeed
                        this.LogHelper.LogMessage("Reset Settings succeeded without errors.");

                        if (IsBackupProvided)
                        {
                            TaskDlgUtil.ShowConfirmWithBackupDialog(BackupFilePath);
                        }
                        else
                        {
                            TaskDlgUtil.ShowConfirmWithoutBackupDialog();
                        }
                    }

                    //Suppress migration, To make sure it will not migrate automatically
                    Environment.SetEnvironmentVariable("ValraTro_SuppressMigration", "true", EnvironmentVariableTarget.Process);

                    LaunchProduct();
                }
                else
                {
                    // reset failed
                    if (TaskDlgUtil.ShowFailureDialog() == ResetSettingsTaskDlgUtil.ExitOption.Yes)
                    {
                        LogHelper.Logger.LogXMLElement(LogOperation.LogMessage, LogCategory.General, "Reset Settings failed!");
                        this.StartupEnv.Logger.LogXMLFinalize();

                        ViewLog();
                    }
                }
            }
            finally
            {

                this.StartupEnv.Logger.LogXMLFinalize();
            }

            return LaunchResult.Succeeded;
        }

        /// <summary>
        /// Exceptions from the viewer are swallowed so a missing browser does not abort the reset
        /// flow.
        /// </summary>
        protected virtual void ViewLog()
        {
            try
            {
                this.StartupEnv.Logger.ViewLog();
            }
            catch
            {
                //In environments where no browser exists;
            }
        }      

        #endregion

        #region Protected Members 

        protected virtual void InitTaskDialogUtil()
        {
            TaskDlgUtil.Dictionary.Add("FeatureName", LocalResources.GetString("FEATURE_NAME_RESET_SETTINGS"));
            TaskDlgUtil.Dictionary.Add("ProductName", StartupEnv.ProductName);

        }                

        /// <summary>
        /// Returns true to go on with the reset, false to stop. A failed backup still returns true
        /// if the user agrees to continue without one.
        /// </summary>
        protected virtual bool BackupUserSettings()
        {
            LogHelper.LogStartSection(LogSection.ResetSettingsBackup);
            try
            {
                //  Start Backup Process
                BackupSettingsLauncher backupLauncher = new BackupSettingsLauncher(this.StartupEnv, this.TaskDlgUtil);
                backupLauncher.Launch();

                // A cancelled backup leaves IsBackupProvided false and stops the whole reset.
                if (backupLauncher.Result == ExportSettingsLauncher.ExportSettingResult.Cancelled)
                {
                    // User cancels backup, quit silently
                    this.LogHelper.LogMessage("User cancels backup, quit silently");
                    return false;
                }

                // Check backup status
                if (backupLauncher.Result == ExportSettingsLauncher.ExportSettingResult.Failed)
                {
                    // ValraTro Backup Failed, ask user if he wants to continue or not
                    this.LogHelper.LogMessage("Backup failed, ask user if wants to continue.");
                    IsBackupProvided = false;

                    if (this.TaskDlgUtil.ShowBackupFailedDialog() == ResetSettingsTaskDlgUtil.ExitOption.Yes)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                // The backup process succeed, continue the reset settings process
                this.LogHelper.LogMessage("Backup succeeded: {0}.", backupLauncher.ExportedZIPFileName);
                IsBackupProvided = true;
                BackupFilePath = backupLauncher.ExportedZIPFileName;
                LogHelper.LogGeneralInfo(LocalResources.GetString("RS_LOG_BACKUP_ZIP_LOCATION"), BackupFilePath);
                LogHelper.LogGeneralInfo(LocalResources.GetString("RS_LOG_BACKUP_DESC"), this.StartupEnv.ProductName);

                return true;
            }
            finally
            {
                LogHelper.LogEndSection();
            }
        }

        /// <summary>
        /// Returns false only when either root folder is empty or the registry branch cannot be
        /// deleted. File errors are recorded in FilesNotAllDeleted instead.
        /// </summary>
        protected virtual bool WipeOutUserSettings()
        {
            LogHelper.LogStartSection(LogSection.ResetSettingsReset);

            try
            {
                // Both roots are needed because both are wiped below; an empty path is never
                // passed to the delete.
                if (!MigUtil.Verify(!string.IsNullOrEmpty(this.StartupEnv.RoamingRootFolder) && !string.IsNullOrEmpty(this.StartupEnv.LocalUserRootFolder)))
                    return false;

                this.LogHelper.LogMessage("Starting wipe out user settings...");

                // Delete registry
                try
                {
                    // DeleteSubKeyTree throws if the key does not exist, so a missing key is
                    // logged as a failure and nothing else is removed.
                    Registry.CurrentUser.DeleteSubKeyTree(this.StartupEnv.ProductRegRootKey);
                    this.LogHelper.LogMessage("Registry tree was successfully deleted: {0}.", this.StartupEnv.ProductRegRootKey);

                }
                catch (Exception e)
                {
                    this.LogHelper.LogError(LocalResources.GetString("ERROR_REGISTRY_DELETE"), @"HKEY_CURRENT_USER\" + StartupEnv.ProductRegRootKey);
                    this.LogHelper.LogMessage("Failed to delete product registry root key due to the exception {0}.", e.ToString());

                    return false;
                }

                // Delete folder
                //  Firstly remove attributes, then delete them one by one
                FilesNotAllDeleted = false;
                // Local before roaming; each is processed independently, and a failure in one does
                // not stop the other.
                string[] folders = new string[] { this.StartupEnv.LocalUserRootFolder, this.StartupEnv.RoamingRootFolder };
                foreach (string folder in folders)
                {
                    DeleteFileOneByOne(folder);
                }

                LogHelper.LogGeneralInfo(LocalResources.GetString("RS_LOG_RESET_HEADER"));
                LogHelper.LogGeneralInfo(LocalResources.GetString("RS_LOG_RESET_REGISTRY"), @"HKEY_CURRENT_USER\" + StartupEnv.ProductRegRootKey);
                LogHelper.LogGeneralInfo(LocalResources.GetString("RS_LOG_RESET_LOCAL_PROFILE"), StartupEnv.ProductName, StartupEnv.LocalUserRootFolder);
                LogHelper.LogGeneralInfo(LocalResources.GetString("RS_LOG_RESET_ROAMING"), StartupEnv.ProductName, StartupEnv.RoamingRootFolder);

                return true;
            }
            finally
            {
                LogHelper.LogEndSection();
            }
        }

        /// <summary>
        /// Depth-first delete that keeps the migration and customization sync folders. Their parent
        /// folders then stay non-empty, so Directory.Delete on them fails and is only logged.
        /// </summary>
        protected virtual void DeleteFileOneByOne(string folder)
        {
            if (!Directory.Exists(folder))
                return;
            
            foreach (string subdir in Directory.GetDirectories(folder))
            {
                // Compared by full path, case-insensitive, so only the exact folder is skipped,
                // not same-named folders elsewhere.
                if (subdir.IsEqualNoCase(StartupEnv.MigrationFolder))
                {
                    this.LogHelper.LogMessage("Migration folder is skipt: {0}.", StartupEnv.MigrationFolder);
                }
                else if(subdir.IsEqualNoCase(StartupEnv.CustomizationSyncFolder))
                {
                    this.LogHelper.LogMessage("Customization Sync folder is skipt: {0}.", StartupEnv.CustomizationSyncFolder);
                }
                else
                {
                    DeleteFileOneByOne(subdir);
                }
            }

            bool canDeleteFolder = true;
            // Delete files in current folder
            foreach (string file in Directory.GetFiles(folder))
            {

                try
                {
                    FileInfo fi = new FileInfo(file);
                    // Read-only files would otherwise make Delete throw.
                    if (fi.IsReadOnly)
                    {
                        fi.IsReadOnly = false;
                    }

                    fi.Delete();
                    this.LogHelper.LogMessage("File is deleted: {0}.", file);
                }
                catch (Exception ex)
                {
                    // One failed file keeps this folder from being deleted, but the remaining
                    // files are still tried.
                    canDeleteFolder = false;
                    FilesNotAllDeleted = true;
                    this.LogHelper.LogError(LocalResources.GetString("ERROR_FILE_DELETE"), ex.Message);
                }
            }

            // Delete current folder
            if (canDeleteFolder)
            {
                try
                {
                    // Non-recursive, so it succeeds only if every subfolder was also removed.
                    Directory.Delete(folder);
                    this.LogHelper.LogMessage("Directory is deleted: {0}.", folder);
                }
                catch(Exception e)
                {
                    this.LogHelper.LogMessage("Directory is not deleted: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Launche the product
        /// </summary>
        protected virtual void LaunchProduct()
        {
            this.StartupEnv.LaunchProduct();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The Task Dialog Util
        /// </summary>
        private ResetSettingsTaskDlgUtil TaskDlgUtil
        {
            get;
            set;
        }
        
        /// <summary>
        /// Store if user has provided an backup
        /// This value will be used when we confirm the reset settings process finished
        /// Based on if backup is provided we will show slightly different Task Dialogs.
        /// </summary>
        private bool IsBackupProvided
        {
            get;
            set;
        }
        
        /// <summary>
        /// Store the backup file path
        /// </summary>
        private string BackupFilePath
        {
            get;
            set;
        }
        
        /// <summary>
        /// Store if we have files which can not be deleted.
        /// </summary>
        private bool FilesNotAllDeleted
        {
            get;
            set;
        }

        /// <summary>
        /// Keep a copy of strongly typed startup environment
        /// </summary>
        private ResetSettingsStartupEnvironment StartupEnv
        {
            get
            {
                // Null if the base environment is not a ResetSettingsStartupEnvironment.
                return base.StartupEnv as ResetSettingsStartupEnvironment;
            }
            set
            {
                base.StartupEnv = value;
            }
        }
        
        /// <summary>
        /// Keep a copy of strongly typed log helper
        /// </summary>
        private LogHelper LogHelper
        {
            get;
            set;
        }             
        
        #endregion

        #region Constructor
        /// <summary>
        /// Only initialize readonly Properties.
        /// RS don't need command line parameters
        /// </summary>
        public ResetSettingsLauncher()
        {
            // The strongly typed environment must be set here because CheckPrerequisite and
            // LaunchImp read its derived members.
            this.StartupEnv = new ResetSettingsStartupEnvironment();
            this.TaskDlgUtil = new ResetSettingsTaskDlgUtil();

            this.IsBackupProvided = false;
            this.BackupFilePath = String.Empty;
            this.FilesNotAllDeleted = false;
        } 
        #endregion
    
    }
}
