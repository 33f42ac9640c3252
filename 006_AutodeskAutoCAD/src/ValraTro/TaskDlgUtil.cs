/*
 * Loads a task dialog by key from the resource URI, passing along the shared Dictionary. It shows
 * the dialog with an overridable callback attached and returns the button result as an int.
 */
using System;
using Autodesk.Windows;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.ValraTro
{
    class TaskDlgUtil
    {   
        #region Properties

        public Uri ResourceUrl
        {
            set;
            get;
        }

        public Dictionary<string, string> Dictionary
        {
            get;
            private set;
        }

        #endregion

        #region Contructor Methods

        public TaskDlgUtil(Uri taskDlgResourceUri)
        {
            ResourceUrl = taskDlgResourceUri;
            Dictionary = new Dictionary<string, string>();
        }

        #endregion

        #region Protected

        protected virtual int ShowTaskDialog(string taskDlgKey)
        {
            TaskDialog taskDlg = TaskDialog.CreateFromFile(ResourceUrl, taskDlgKey,
                Dictionary);
            taskDlg.Callback += TaskDialogCallback;
            // Show returns the chosen button's id. The callback is then cleared so the dialog
            // keeps no reference back to this helper.
            int retValue = taskDlg.Show();

            // Detach the callback             
            taskDlg.Callback = null;

            return retValue;
        }       

        /// <summary>
        /// The default callback ignores all notifications and returns false. Subclasses override it
        /// to handle specific ones.
        /// </summary>
        protected virtual bool TaskDialogCallback(ActiveTaskDialog taskDialog,
            TaskDialogCallbackArgs args, object mpCallbackData)
        {
            return false;
        }

        #endregion
    }
}
