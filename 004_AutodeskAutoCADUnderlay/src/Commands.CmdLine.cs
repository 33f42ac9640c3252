/*
 * Attaches an underlay from the command line. AttachCmdLine reads a path, settles the file type
 * and descriptor, and loads the file's sheets. When there is more than one sheet, it asks for one
 * and resolves the answer through FindSheet. AddCmdLineDefinition then makes or reuses a
 * dictionary definition, and a single parameter set goes to UnderlayAttachWorker. Definitions are
 * written in the document's top transaction, so one must already be open, and the sheet collection
 * is disposed on every exit from the attach step.
 */
using System;
using System.IO;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.Underlay
{
    public sealed partial class Commands
    {
        /// <summary>
        /// The command-line attach: the file by typed path, the sheet (or model) by name or
        /// number, then insertion point, scale and rotation through the attach worker. Runs in the
        /// caller's transaction; true when something was attached (the caller commits). With
        /// allTypes the file's type decides: images, drawings and point clouds go to AttachUtil
        /// (true then too, so that what the host did is kept).
        /// </summary>
        private static bool AttachCmdLine(UnderlayHost host, string itemLabel, UnderlayFileDescriptor desc, bool allTypes)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // Without allTypes, the type comes from the descriptor's display name; with allTypes,
            // it is decided from the typed file itself further down.
            ValidateFileType.FileType fileType = allTypes ? ValidateFileType.FileType.ekAll
                : ValidateFileType.GetFileTypeFromExt(desc.DisplayName);

            string prompt = allTypes ? LocalResources.GetString("IDS_GETATTACHALLFILECMDLINEPROMPT")
                : String.Format(LocalResources.GetString("IDS_GETFILECMDLINEPROMPT"), desc.DisplayName);
            PromptStringOptions pso = new PromptStringOptions("\n" + prompt);
            pso.AllowSpaces = true;
            PromptResult pr = ed.GetString(pso);
            if (pr.Status != PromptStatus.OK)
                return false;
            // Surrounding blanks are trimmed before quotes are stripped, so an answer such as
            // "plan b.pdf" in quotes yields the bare path; an empty result ends the command with
            // false.
            string file = pr.StringResult.Trim().Trim('"');
            if (file.Length == 0)
                return false;
            if (!File.Exists(file))
            {
                ed.WriteMessage(String.Format(LocalResources.GetString("ERR_FILENOTFOUND"), file) + "\n");
                return false;
            }

            if (allTypes)
            {
                fileType = ValidateFileType.GetFileTypeFromFileName(file);
                switch (fileType)
                {
                    case ValidateFileType.FileType.ekImage:
                        if (!AttachUtil.CheckImageFile(file))
                            break;
                        AttachUtil.ImageAttach(file);
                        return true;
                    case ValidateFileType.FileType.ekAdPointCloud:
                        AttachUtil.PointCloudAttach(file);
                        return true;
                    case ValidateFileType.FileType.ekDwg:
                        if (!AttachUtil.CheckDwgFile(file))
                            break;
                        AttachUtil.XAttach(new string[] { file });
                        return true;
                    case ValidateFileType.FileType.ekDwf:
                        // DWF and PDF switch to their own descriptors; a null descriptor is
                        // reported below as an invalid file.
                        desc = m_DwfFileDesc;
                        break;
                    case ValidateFileType.FileType.ekPdf:
                        desc = m_PdfFileDesc;
                        break;
                    // Any type not matched above is treated as DGN.
                    default:
                        // like DispatchAttach, anything else is tried as DGN
                        fileType = ValidateFileType.FileType.ekDgn;
                        desc = m_DgnFileDesc;
                        break;
                }
                if (desc == null)
                {
                    ed.WriteMessage(ValidateFileType.GetCmdNameFromType(fileType) + LocalResources.GetString("IDS_ERR_INVALIDFILE") + "\n");
                    return false;
                }
                // The host and item label passed in by the caller are replaced to match the
                // detected type, so DGN files are asked for a model and the others for a sheet.
                host = ValidateFileType.GetHost(fileType);
                itemLabel = LocalResources.GetString(fileType == ValidateFileType.FileType.ekDgn ? "IDS_MODEL" : "IDS_SHEET");
            }
            else if (!ValidateFileType.CheckFileExtType(file, fileType))
            {
                ed.WriteMessage(ValidateFileType.GetCmdNameFromType(fileType) + LocalResources.GetString("IDS_ERR_INVALIDFILE") + "\n");
                return false;
            }
            // The type is recorded only after the file has passed its checks, so a rejected file
            // leaves it unchanged.
            CurrentCmdFileType = fileType;
            // The full path is what the definition stores and what AddCmdLineDefinition compares
            // with, so a relative answer and its absolute form reach the same definition.
            file = Path.GetFullPath(file);

            UnderlaySheets sheets = AttachUnderlayDialog.GetSheets(file, host, desc, false, false);
            if (sheets == null)
                return false;
            try
            {
                int index = 0;
                // A file with one sheet is attached without asking; otherwise the loop repeats
                // until an answer matches, and only a prompt that does not return OK leaves it.
                if (sheets.Count > 1)
                {
                    index = -1;
                    while (index < 0)
                    {
                        PromptStringOptions itemOpts = new PromptStringOptions("\n" +
                            String.Format(LocalResources.GetString("IDS_CMDLINE_ITEMPROMPT"), itemLabel, sheets[0].Name));
                        itemOpts.AllowSpaces = true;
                        PromptResult itemResult = ed.GetString(itemOpts);
                        if (itemResult.Status != PromptStatus.OK)
                            return false;
                        string answer = itemResult.StringResult.Trim();
                        // Pressing Enter alone picks the first sheet, which the prompt shows as
                        // the default. For example, with sheets A, B and C, the answer "2" gives
                        // index 1 unless some sheet is literally named "2".
                        index = FindSheet(sheets, answer.Length == 0 ? sheets[0].Name : answer);
                        if (index < 0)
                            ed.WriteMessage(String.Format(LocalResources.GetString("IDS_CMDLINE_NOITEM"), itemLabel, answer) + "\n");
                    }
                }
                UnderlayItem item = sheets[index];
                string key = AddCmdLineDefinition(file, item, desc);
                // All three "specify" flags are on, with origin, scale 1 and rotation 0 as
                // starting values, master units chosen and the file path as the name.
                UnderlayAttachDlgParameters.SetDlgSetting(true, true, true, Point3d.Origin, new Scale3d(1.0), 0.0, true, file);
                // The worker takes 1-based pages, so index 0 becomes page 1.
                UnderlayAttachDlgParameters[] parameters = { new UnderlayAttachDlgParameters(index + 1, key, item.Units, item.Extents) };
                return UnderlayAttachWorker(parameters, desc.ReferenceType, desc.DefinitionType);
            }
            finally
            {
                sheets.Dispose();
            }
        }

        /// <summary>
        /// The index of the sheet named answer (any case), else of the sheet numbered answer
        /// (counted from 1), else -1.
        /// </summary>
        private static int FindSheet(UnderlaySheets sheets, string answer)
        {
            // Names are checked before numbers, so a sheet named "3" is found by name before "3"
            // is read as the third sheet.
            for (int i = 0; i < sheets.Count; i++)
            {
                if (String.Compare(sheets[i].Name, answer, true) == 0)
                    return i;
            }
            int number;
            // Numbers outside 1..Count, such as 0 or Count+1, fall through to -1.
            if (Int32.TryParse(answer, out number) && number >= 1 && number <= sheets.Count)
                return number - 1;
            return -1;
        }

        /// <summary>
        /// Makes (or reuses) the definition of one sheet under the dialog's key scheme:
        /// file name + separator + sheet name; a name taken by another file gets "_n" added to the
        /// file-name part.
        /// </summary>
        private static string AddCmdLineDefinition(string file, UnderlayItem item, UnderlayFileDescriptor desc)
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            Transaction trans = db.TransactionManager.TopTransaction;
            // The named objects dictionary is opened for write because the per-type dictionary may
            // have to be added to it.
            DBDictionary nod = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
            // Each definition type keeps its definitions in its own dictionary under this key.
            string dictKey = UnderlayDefinition.GetDictionaryKey(desc.DefinitionType);
            DBDictionary dict;
            if (nod.Contains(dictKey))
            {
                dict = (DBDictionary)trans.GetObject(nod.GetAt(dictKey), OpenMode.ForWrite);
            }
            else
            {
                dict = new DBDictionary();
                nod.SetAt(dictKey, dict);
                trans.AddNewlyCreatedDBObject(dict, true);
            }

            string separator = LocalResources.GetString("IDS_SHEETKEYSEPARATOR");
            // The separator is removed from the file-name part so that it appears only between the
            // file part and the sheet name, the same rule AttachNewKeyDialog keeps for typed keys.
            string baseKey = SymbolUtilityServices.RepairSymbolName(Path.GetFileNameWithoutExtension(file).Replace(separator, ""), false);
            string key = SymbolUtilityServices.RepairSymbolName(baseKey + separator + item.Name, false);
            // For example, for plan.pdf and sheet S1, the key plan<sep>S1 is returned if it
            // belongs to a loaded definition of this same file. Otherwise plan_1<sep>S1,
            // plan_2<sep>S1 and so on are tried until one is free or matches.
            for (int n = 1; dict.Contains(key); n++)
            {
                UnderlayDefinition existing = (UnderlayDefinition)trans.GetObject(dict.GetAt(key), OpenMode.ForRead);
                // The path comparison ignores case, and a definition of the same file that is not
                // loaded is not reused.
                if (String.Compare(existing.ActiveFileName, file, true) == 0 && existing.Loaded)
                    return key;
                key = SymbolUtilityServices.RepairSymbolName(baseKey + "_" + n + separator + item.Name, false);
            }

            UnderlayDefinition def = (UnderlayDefinition)Activator.CreateInstance(desc.DefinitionType);
            if (def is DgnDefinition)
                ((DgnDefinition)def).UseMasterUnits = true;
            def.SourceFileName = file;
            def.SetUnderlayItem(file, file, item);
            dict.SetAt(key, def);
            // Registering the new object with the top transaction makes it commit or roll back
            // together with the rest of the attach.
            trans.AddNewlyCreatedDBObject(def, true);
            return key;
        }
    }
}
