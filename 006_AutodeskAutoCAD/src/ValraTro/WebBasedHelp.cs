/*
 * Wraps the help entry points of the native AcHelpWrapper.dll. InitializeHelp passes a parent of
 * 0, ShowHelp opens a topic, and ShutDownHelp uninitializes help.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Autodesk.AutoCAD.ValraTro
{
    public class WebBasedHelp
    {
        #region Helper APIs
        [DllImport("AcHelpWrapper.dll", CharSet = CharSet.Auto)]
        private static extern bool ShowHelp(string pszHelpFile, string pszTopic, int nCmd);

        [DllImport("AcHelpWrapper.dll", CharSet = CharSet.Auto)]
        private static extern bool UninitializeHelp();

        [DllImport("AcHelpWrapper.dll", CharSet = CharSet.Auto)]
        private static extern bool InitializeHelp(long nParent);

        public static void ShowHelp(string helpFileWithPath, string helpPage)
        {
            // Strips the 11-character prefix, so a page of "?contextId=X" becomes "X" and only the
            // id reaches the native call.
            if (helpPage.StartsWith("?contextId="))
            {
                helpPage = helpPage.Remove(0, 11);
            }

            // helpFileWithPath is not used. The native call gets a null file, the topic, and
            // command 0.
            WebBasedHelp.ShowHelp(null, helpPage, 0);
        }
        #endregion

        #region Helper Functions
        public static void InitializeHelp()
        {
            WebBasedHelp.InitializeHelp(0);
        }

        public static void ShutDownHelp()
        {
            WebBasedHelp.UninitializeHelp();
        }
        #endregion
    }
}
