/*
 * Connects managed dialogs to the native block authoring code and adds two commands. Initialize
 * loads this assembly's resources for the product's locale, then passes five static methods to
 * AcAeNetServices as delegates, so later native requests open the lookup dialog, one of three
 * block properties table dialog variants, or the settings window. The table dialogs open the table
 * for write inside a transaction and commit only when the user closes with OK, so Cancel rolls
 * back the edits. BlookupTable finds a lookup action from the pick set or by prompting, then
 * reuses InvokeLookupDialog.
 */
using System.Globalization;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal.DatabaseServices;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    /// <summary>
    /// This class just initializes a set of Wrappers for unmanaged code.
    /// Any class that inherits Autodesk.AutoCAD.Runtime.IExtensionApplication interface must have methods Initialize() and Terminate()
    /// </summary>
    public class LookupDialogApplication : IExtensionApplication
    {
        /// <summary>
        /// Does nothing, so the delegates registered in Initialize are not cleared here.
        /// </summary>
        public void Terminate()
        {
        }

        public void Initialize()
        {
            System.Resources.ResourceManager t = new System.Resources.ResourceManager(typeof(LookupDialog));
            // The culture comes from the product's LCID with user overrides enabled, so the
            // resources that get loaded match the running product's language. The returned string
            // is discarded.
            t.GetString("OkBtn.AccessibleDescription", new CultureInfo(SystemObjects.DynamicLinker.ProductLcid, true)); // just to autoload resources

            // These registrations connect the static methods below to the native requests that
            // open each dialog.
            AcAeNetServices.SetInvokeLookupDialogProc(new InvokeLookupDialog(LookupDialogApplication.InvokeLookupDialog));
            AcAeNetServices.SetInvokeBTableDialogProc(new InvokeBTableDialog(LookupDialogApplication.InvokeBTableDialog));
            AcAeNetServices.SetInvokeBTableDialog2Proc(new InvokeBTableDialog2(LookupDialogApplication.InvokeBTableDialog2));
            AcAeNetServices.SetInvokeBTableDialog3Proc(new InvokeBTableDialog3(LookupDialogApplication.InvokeBTableDialog3));
            AcAeNetServices.SetInvokeBESettingsProc(new InvokeBESettings(LookupDialogApplication.InvokeBESettings));
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK. The using block disposes the dialog
        /// once ShowModalDialog returns.
        /// </summary>
        public static bool InvokeLookupDialog(ObjectId lookupActionId)
        {
            using (LookupDialog dlg = new LookupDialog(lookupActionId))
            {
                DialogResult res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg);
                return (res == DialogResult.OK);
            }
        }

        public static bool InvokeBTableDialog(ObjectId tableId)
        {
            Database db = tableId.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Starts as Cancel so the transaction is aborted whenever OK is not reached.
                DialogResult res = DialogResult.Cancel;
                using (BlockPropertiesTable table = tr.GetObject(tableId, OpenMode.ForWrite) as BlockPropertiesTable)
                {
                    // The as cast yields null when the id names an object of another type. In that
                    // case the message goes to the active document's editor, the unchanged
                    // transaction is committed and false is returned.
                    if (table == null)
                    {
                        // Should never get here
                        string str = LocalResources.GetString("ErrNotLookupAction");
                        Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                        ed.WriteMessage(str);
                        tr.Commit();
                        return false;
                    }
                    // The start row is the table's DefaultActiveRowIndex, and the last argument is
                    // fixed at true. InvokeBTableDialog3 forwards its own value there instead.
                    using (BlockPropertiesTableDialog dlg = new BlockPropertiesTableDialog(table, true, table.DefaultActiveRowIndex, true))
                    {
                        res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg);
                    }
                }
                // Committing keeps every change the dialog made through the write-opened table,
                // and Abort discards them all.
                if (res == DialogResult.OK)
                    tr.Commit();
                else
                    tr.Abort();
                return (res == DialogResult.OK);
            }
        }
        
        /// <summary>
        /// This is the same as InvokeBTableDialog, except the caller supplies the last dialog
        /// argument.
        /// </summary>
        public static bool InvokeBTableDialog3(ObjectId tableId, bool bNew)
        {
            Database db = tableId.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DialogResult res = DialogResult.Cancel;
                using (BlockPropertiesTable table = tr.GetObject(tableId, OpenMode.ForWrite) as BlockPropertiesTable)
                {
                    if (table == null)
                    {
                        // Should never get here
                        string str = LocalResources.GetString("ErrNotLookupAction");
                        Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                        ed.WriteMessage(str);
                        tr.Commit();
                        return false;
                    }
                    // Forwards bNew as the final dialog argument. Everything else matches
                    // InvokeBTableDialog.
                    using (BlockPropertiesTableDialog dlg = new BlockPropertiesTableDialog(table, true, table.DefaultActiveRowIndex, bNew))
                    {
                        res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg);
                    }
                }
                if (res == DialogResult.OK)
                    tr.Commit();
                else
                    tr.Abort();
                return (res == DialogResult.OK);
            }
        }

        /// <summary>
        /// The caller passes an already open table, which using (table) disposes on every path. No
        /// transaction is started here, and the second dialog argument is false.
        /// </summary>
        public static int InvokeBTableDialog2(BlockPropertiesTable table, int activeRow)
        {
            using (table)
            {
                using (BlockPropertiesTableDialog dlg = new BlockPropertiesTableDialog(table, false, activeRow, true))
                {
                    DialogResult res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg);
                    if (res != DialogResult.OK)
                        return -1;
                    // On OK this returns the row chosen in the dialog, for example 3 if row 3 was
                    // active when the user confirmed. Any other result returns -1.
                    return dlg.ActiveRowIndex;
                }
            }
        }

        public static void InvokeBESettings()
        {
            // Shown modally with no result returned. The BESETTINGS command does the same.
            BESettingsWindow dlg = new BESettingsWindow();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(dlg);
        }
    }

    public class Commands
    {
        /// <summary>
        /// UsePickSet lets SelectImplied below read objects that were selected before the command
        /// started.
        /// </summary>
        [CommandMethod("AcAeNetCommands", "BlookupTable", "BlookupTable", CommandFlags.UsePickSet, "BLOOKUPTABLE")]
        public void BlookupTable()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            string str;

            short iBlockEditor = (short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("BLOCKEDITOR");
            // A BLOCKEDITOR value of 0 stops the command with a message before any prompt.
            if (iBlockEditor == 0)
            {
                str = LocalResources.GetString("CmdNotAllowed");
                ed.WriteMessage(str);
                return;
            }
            str = LocalResources.GetString("PromptSelectLookup");
            PromptEntityOptions selectEntityOptions = new PromptEntityOptions(str);
            // With AllowNone, pressing Enter returns a status other than OK, which ends the
            // command in the loop below.
            selectEntityOptions.AllowNone = true;

            // A default ObjectId is null, and the loop below keeps prompting until it is set.
            ObjectId lookupActionId = new ObjectId();
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            // Use implied selection first
            PromptSelectionResult psr = ed.SelectImplied();
            // The preselection is used only when exactly one object is selected. With several
            // objects, or one that is not a lookup entity, the id stays null and the user is
            // prompted.
            if (psr.Status == PromptStatus.OK && psr.Value.Count == 1)
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockLookupActionEntity entity = tr.GetObject(psr.Value[0].ObjectId, OpenMode.ForRead) as BlockLookupActionEntity;
                    if (entity != null)
                        lookupActionId = entity.Element;
                    tr.Commit();
                }
            }
            while (lookupActionId.IsNull)
            {
                // A cancel or empty response ends the command. A pick of the wrong type prints an
                // error and the loop prompts again.
                PromptEntityResult per = ed.GetEntity(selectEntityOptions);
                if (per.Status != PromptStatus.OK)
                    return;

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockLookupActionEntity entity = tr.GetObject(per.ObjectId, OpenMode.ForRead) as BlockLookupActionEntity;
                    if (entity != null)
                    {
                        lookupActionId = entity.Element;
                        // Breaking out skips Commit, and the transaction is disposed uncommitted,
                        // but the object was opened only for read.
                        break;
                    }

                    str = LocalResources.GetString("ErrNotLookupAction");
                    ed.WriteMessage(str);
                    tr.Commit();
                }
            }
            if (lookupActionId.IsNull)
                return;
            // The command ignores the dialog's OK or Cancel result.
            LookupDialogApplication.InvokeLookupDialog(lookupActionId);
        }

        [CommandMethod("AcAeNetCommands", "BESETTINGS", "BESETTINGS", CommandFlags.Modal, "BESETTINGS")]
        public void BESettings()
        {
            BESettingsWindow dlg = new BESettingsWindow();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(dlg);
        }

    }
}
