/*
 * Shows the reset-settings task dialogs, each picked by a key into the Taskdialogs.xaml resource
 * that the static constructor gives to the base class. Each Show method forwards its key to the
 * base ShowTaskDialog, which builds the dialog and attaches TaskDialogCallback. That callback
 * clears the window icons once the dialog exists. The int result is cast to ExitOption, so callers
 * compare it with the standard button values or the Backup and NoBackup ids.
 * ShowConfirmWithBackupDialog writes into the shared Dictionary before the dialog is built.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.Windows;
using Autodesk.AutoCAD.ValraTro;


namespace Autodesk.AutoCAD.ResetSettings
{
    internal sealed class ResetSettingsTaskDlgUtil : TaskDlgUtil
    {
        #region ExitOption
        /// <summary>
        /// OK, Cancel, Yes and No equal the Win32 IDOK, IDCANCEL, IDYES and IDNO values, so
        /// standard button results cast directly. Backup and NoBackup must match the button ids the
        /// dialog returns.
        /// </summary>
        public enum ExitOption
        {
            OK = 1,
            Cancel = 2,
            Yes = 6,
            No = 7,
            Backup = 1001, // Do the backup
            NoBackup = 1002, // Don't do the backup
        }; 
        #endregion

        #region Constructor
        public ResetSettingsTaskDlgUtil() : base(ResetSettingsTaskDlgUrl)
        {

        } 
        #endregion

        #region Protected Members
        /// <summary>
        /// Returns false for every notification, the same as the base callback, and only acts on
        /// the Created notification.
        /// </summary>
        protected override bool TaskDialogCallback(ActiveTaskDialog taskDialog, TaskDialogCallbackArgs args, object mpCallbackData)
        {
            if (args.Notification == TaskDialogNotification.Created)
            {
                // Set the dialog title icon. Has to be done when the dialog window is actually created.
                SendMessage(taskDialog.Handle, WM_SETICON, ICON_SMALL, 0);
                // A zero lParam sets the icon handle to none for both the small and Alt-Tab icons,
                // so the dialog shows no icon.
                SendMessage(taskDialog.Handle, WM_SETICON, ICON_SMALL2, 0);
            }

            return false;
        } 
        #endregion

        #region Public Members

        /// <summary>
        /// Hides the base int version so callers get an ExitOption. A result with no matching
        /// member still casts, giving an unnamed enum value.
        /// </summary>
        public new ExitOption ShowTaskDialog(string taskDlgKey)
        {
            int lResult=base.ShowTaskDialog(taskDlgKey);
            return (ExitOption)lResult;
        }

        public void ShowNoSettingToResetDialog()
        {
            ShowTaskDialog("TaskDialog_NoSettingsToReset");
        }

        internal void ShowProductInRunningDialog()
        {
            ShowTaskDialog("TaskDialog_ProductIsRunning");
        }

        public ExitOption ShowRequestForBackupDialog()
        {
            return ShowTaskDialog("TaskDialog_RequestForBackup");
        }

        public ExitOption ShowBackupFailedDialog()
        {
            return ShowTaskDialog("TaskDialog_BackupFailed");
        }

        public void ShowConfirmWithBackupDialog( string backupFileName )
        {
            // The entry is keyed BackupFilePath for the dialog definition. It stays in Dictionary
            // and is passed to every later dialog shown by this instance.
            Dictionary["BackupFilePath"] = backupFileName;
            ShowTaskDialog("TaskDialog_ConfirmWithBackup");
        }

        public void ShowConfirmWithoutBackupDialog()
        {
            ShowTaskDialog("TaskDialog_ConfirmWithoutBackup");
        }

        public ExitOption ShowFailureDialog()
        {
            return ShowTaskDialog("TaskDialog_Failure");
        }

        public ExitOption ShowFilesNotDeletedDialog()
        {
            return ShowTaskDialog("TaskDialog_FilesNotDeleted");
        }

        public void ShowFilesSelectDifferentFolderDialog()
        {
            ShowTaskDialog("TaskDialog_SelectDifferentFolder");
        } 
        #endregion
        
        #region Private Static
        private static readonly Uri ResetSettingsTaskDlgUrl;
        private const uint WM_SETICON = 0x0080;

        private const int ICON_SMALL = 0; // Title bar, systray.
        private const int ICON_SMALL2 = 2; // Alt-Tab and WM_GETICON.

        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        static ResetSettingsTaskDlgUtil()
        {
            // A relative pack component path, resolved within the ValraTro assembly.
            ResetSettingsTaskDlgUrl = new Uri(@"/ValraTro;component/ResetSettings/Taskdialogs.xaml", System.UriKind.Relative);
        } 
        #endregion
    }
}
