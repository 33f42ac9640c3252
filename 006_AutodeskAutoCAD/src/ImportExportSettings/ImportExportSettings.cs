/*
 * Asks the user to start the product before an import or export of settings, and starts the
 * product's executable if they confirm. The dialog text depends on ExportMsg, and the executable
 * is chosen by prodInfo.isAcad.
 */
using Autodesk.AutoCAD.ValraTro;
using Autodesk.AutoCAD.CustomMigrator;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.ImportExportSettings
{
    public class ImportExportSettings
    {
        public static void LaunchProductFirst(ProductInfo prodInfo, string AppInstallDir, bool ExportMsg)
        {
            //file path
            string prodName = AppInstallDir + (prodInfo.isAcad ? "acad" : "acadlt") + ".exe";

            using (LaunchDialog browsedlog = new LaunchDialog())
            {
                browsedlog.dlgName = prodInfo.m_productName;

                if (ExportMsg)
                {
                    browsedlog.messageBody = String.Format(LocalResources.GetString("Export_Launch_Message"), prodInfo.m_productName);
                }
                else
                {
                    browsedlog.messageBody = String.Format(LocalResources.GetString("Import_Launch_Message"), prodInfo.m_productName);
                }

                if (browsedlog.ShowDialog() == DialogResult.OK)
                {
                    // If the executable is missing, nothing is started and no message is shown.
                    if (File.Exists(prodName))
                    {
                        Process.Start(prodName);
                    }
                }
            }
        }
    }
}
