using System;
using System.Text;
using System.Collections;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using System.Collections.Specialized;
using System.Collections.Generic;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;

namespace Autodesk.AutoCAD.LayerTools
{
    /// <summary>
    /// Creates LayerToolsUtils object that contains Utilities necessary for Layer Tools 
    /// commands functioning
    /// </summary>
    class LayerToolsUtils
    {


        // The default states for layer freeze commands   
        // Static - the states persists during invocation of the LAYISO, LAYOFF, LAYFRZ,  LAYVPI command in the current session of AutoCAD 


        public static int m_nISOVpState = 2;//default state is off in model / freeze in all VPs
        /// <summary>
        /// Defaults used until readDefaultFromRegistry loads saved values; being static, the values
        /// persist across command invocations for the rest of the session.
        /// </summary>
        public static int m_nOFFVpFreeze = 0;
        public static int m_nOFFBlockNesting = 1;
        public static int m_nFRZVpFreeze = 1;
        public static int m_nFRZBlockNesting = 1;
        public static int m_nVPILayout = 1;
        public static int m_nVPIBlockNesting = 1;
        public Editor m_ed;
        private LayerCommand m_command;

        /// <summary>
        /// Constructs LayerToolsUtlis object
        /// </summary>
        /// <param name="command">enum LayerCommand object to indicate what command is invoked, 
        /// it affects current state of comboboxes and radio buttons on VPLayersDlg</param>
        public LayerToolsUtils(LayerCommand command)
        {
            // The editor is captured at construction, so prompts and messages go to the document
            // that was active then, even if another document becomes active later.
            m_ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            m_command = command;
        }

        /// <summary>
        /// Hides the first keyword whose global name matches the given prompt
        /// </summary>
        /// <param name="enumKwColl"> the enumerated keyword collection</param>
        /// <param name="prompt">the string of keyword to be found and hidden</param>
        public void hidePrompt(IEnumerator enumKwColl, string prompt)
        {
            // Stops at the first match, so later keywords with the same global name stay visible;
            // the comparison is ordinal and case sensitive.
            while (enumKwColl.MoveNext())
            {
                Keyword keyword = (Keyword)enumKwColl.Current;
                if (keyword.GlobalName.CompareTo(prompt) == 0)
                {
                    keyword.Visible = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Finds and compares given layer in the given layer array
        /// </summary>
        /// <param name="layerArr">layer array on which the search is based</param>
        /// <param name="lay">layer to compare</param>
        /// <returns>true if search was succeded, false if layer wasn't found</returns>
        public bool findLayerInArray(ArrayList layerArr, string lay)
        {
            // Linear scan; entries that are not strings become null and never match a non-null
            // name.
            for (int i = 0; i < layerArr.Count; i++)
            {
                // AutoCAD IS case INSENSITIVE
                if (string.Compare(lay, layerArr[i] as string, true) == 0)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Set the selected layer or Layer to be deleted if valid in the edit box
        /// </summary>
        /// <return>string Collection that contains the names of the selected layers or string collection of new layers  </return>
        public StringCollection mch_delDialog()
        {
            // Opens its own transaction and commits it so new layers created in the dialog are
            // kept; callers already inside a transaction should use the overload taking one.
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                StringCollection layersSelected = mch_delDialog(t);
                t.Commit();
                return layersSelected;
            }
        }
        public StringCollection mch_delDialog(Transaction t)
        {
            StringCollection layersSelected = new StringCollection();

            // For any command other than LAYMCH, LAYDEL or LAYMRG the picker keeps its own default
            // title, hint and selection mode.
            using (LayerPicker dlg = new LayerPicker(t))
            {
            // Set Dialog Labels and other settings
            switch (m_command)
            {
                case LayerCommand.LAYMCH:
                    dlg.Title = LocalResources.GetString("IDS_MCH_TITLE");
                    dlg.Hint = LocalResources.GetString("IDS_COPYTOLAYER_HINT");
                    dlg.SelectionMode = System.Windows.Forms.SelectionMode.One;
                    dlg.AllowLayerCreation = true;
                    dlg.HelpTopic = "ChangeToLayerDialog";
                    break;
                case LayerCommand.LAYDEL:
                    dlg.Title = LocalResources.GetString("IDS_DEL_TITLE");
                    dlg.Hint = LocalResources.GetString("IDS_DEL_HINT");
                    dlg.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
                    dlg.Disable0andCurrentAndLockedLayers = true;
                    dlg.AllowLayerCreation = false;
                    dlg.AllowLayerDeletion = true;
                    dlg.HelpTopic = "DeleteLayersDialog";
                    break;
                case LayerCommand.LAYMRG:
                    dlg.Title = LocalResources.GetString("IDS_MRG_TITLE");
                    dlg.Hint = LocalResources.GetString("IDS_MRG_HINT");
                    dlg.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
                    dlg.Disable0andCurrentAndLockedLayers = true;
                    dlg.AllowLayerCreation = false;
                    dlg.AllowLayerDeletion = false;
                    dlg.HelpTopic = "MergeLayersDialog";
                    break;
                default:
                    break;
            }

            // The dialog is shown modally over the main window, so the drawing cannot be edited
            // while it is open.
            System.Windows.Forms.DialogResult result = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, (System.Windows.Forms.Form)dlg, true);

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.SelectedLayers;    // Layers Selected
            }
            }

            // Cancel or any result other than OK returns an empty collection, never null.
            return layersSelected;    // emptry string collection , no layer selected
        }
        /// <summary>
        /// Prompts the old AutoCAD command Yes, No
        /// </summary>
        /// <param name="question">Prompt required</param>
        /// <param name="def">Default Response: 0 for No, else Yes </param>
        /// <return> bool True for yes else false </return>
        public bool getUserResponse(string question, int def)
        {
            // Keyword order matters here: "Yes No" defines the local names that the result is
            // compared against below.
            PromptKeywordOptions  kwo = new PromptKeywordOptions("\n" + question, "Yes No");
            if ( def == 0)
                kwo.Keywords.Default = "No";

            else
                kwo.Keywords.Default = "Yes";

            PromptResult kw;
            try
            {
                // Any exception from the prompt is reported and treated as a No answer.
                kw = m_ed.GetKeywords(kwo);
            }
            catch
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                return false;
            }

            if (kw.Status == PromptStatus.OK)
            {
                if (kw.StringResult.CompareTo("Yes") == 0)
                    return true;
                else if (kw.StringResult.CompareTo("No") == 0)
                    return false;
            }
            else if (kw.Status == PromptStatus.Cancel)
            {
                // Sends a Ctrl+C character to cancel the running command, so the caller should not
                // assume the command continues after a cancelled prompt.
                m_ed.Document.SendStringToExecute("\u0003", true, false, false);
                return false;
            }
            // Reached for None, Error, keyword results other than Yes/No, or other statuses; all
            // are treated as No.
            return false;
        }

        /// <summary>
        /// Gets all Block table records that are not external references or xrefs or Model space and Paper spaces
        /// </summary>
        /// <param name="t">the transaction to use</param>
        /// <return>ArrayList of all blockTableRecords found</return>
        public ArrayList getBlockDefs(Transaction t) 
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            BlockTable blkTable = (BlockTable)t.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord oBlkTableRec;
            ArrayList BlockTableRecordList = new ArrayList();

            foreach (ObjectId id in blkTable)
            {
                // Assumes every block table entry is a BlockTableRecord; a null result would throw
                // on the next line.
                oBlkTableRec = t.GetObject(id, OpenMode.ForRead) as BlockTableRecord;
                // Excludes xref, overlay and dependent blocks and all layouts, including model
                // space, leaving only local block definitions.
                if (!oBlkTableRec.IsFromExternalReference && !oBlkTableRec.IsFromOverlayReference &&
                    !oBlkTableRec.IsLayout && ! oBlkTableRec.IsDependent )       
                {
                    BlockTableRecordList.Add( oBlkTableRec);
                } 
            }
            return BlockTableRecordList;      
        }

        /// <summary>
        /// Gets all Block table records that are not external references or xrefs or Model space and Paper spaces,
        /// and all viewports of the paper space layouts. 
        /// </summary>
        /// <param name="t"> the transaction</param>
        /// <param name="layersSelected">the layers already selected</param>
        /// <param name="vpToBeChanged">to return number of viewports that is on a liayer selected to make a warning</param>
        /// <return> ArrayList holding the block definition list and the viewport id list</return> 
        
        public ArrayList getBlockDef_ViewportList(Transaction t, StringCollection layersSelected, ref int vpToBeChanged)
        {
          
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            BlockTable blkTable = (BlockTable)t.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord oBlkTableRec;
            ArrayList BlockTableRecordList = new ArrayList();
            ArrayList PSspacesList = new ArrayList();
            ArrayList viewportList = new ArrayList();

            ArrayList outputArray = new ArrayList();

            foreach (ObjectId id in blkTable)
            {
                oBlkTableRec = t.GetObject(id, OpenMode.ForRead) as BlockTableRecord;
                if (!oBlkTableRec.IsFromExternalReference && !oBlkTableRec.IsFromOverlayReference && 
                    !oBlkTableRec.IsLayout  && ! oBlkTableRec.IsDependent )            
                {
                    BlockTableRecordList.Add(oBlkTableRec);
                } 
                // Every layout block except model space counts as paper space, so viewports are
                // collected from all layouts.
                if (oBlkTableRec.IsLayout && oBlkTableRec.Name.CompareTo("*Model_Space") != 0 )
                {
                    PSspacesList.Add(oBlkTableRec);
                }
            }

            bool bSkipViewports = false;
            // A positive count on entry means the caller already has a count; collection still
            // runs but counting is skipped, so the value is not incremented again.
            if ( vpToBeChanged > 0 ) 
                bSkipViewports = true; 

            // Collect the viewports of each paper space and count those on a selected layer
                foreach (BlockTableRecord btrLo in PSspacesList)
                {

                    oBlkTableRec = (BlockTableRecord)t.GetObject(btrLo.ObjectId, OpenMode.ForRead);
                    
                    foreach (ObjectId ent in oBlkTableRec)
                    {
                        DBObject dbObj = t.GetObject(ent, OpenMode.ForRead);

                        if (dbObj is Viewport)
                        {
                            // Viewport ids are collected even when counting is skipped, so the
                            // returned list is always complete.
                            viewportList.Add(ent);
                 
                            if (!bSkipViewports)
                            {
                                Entity candidate = (Entity)dbObj;
                                // Passing false opens the layer only if it has not been erased.
                                LayerTableRecord ltr = (LayerTableRecord)t.GetObject(candidate.LayerId, OpenMode.ForRead, false);

                                // StringCollection.Contains is case sensitive, unlike
                                // findLayerInArray, so the name's case must match exactly.
                                if (layersSelected.Contains(ltr.Name))
                                {
                                    // Example: two selected layers each holding three viewports,
                                    // entering with 0, leaves vpToBeChanged at 6.
                                    vpToBeChanged = vpToBeChanged + 1;
                                }
                            }

                        }
                        
                    }
                }

            // Fixed output layout: index 0 holds the block definitions and index 1 holds the
            // viewport ObjectIds.
            outputArray.Add(BlockTableRecordList);
            outputArray.Add(viewportList);
            return outputArray;
        }
        
        /// <summary>
        /// Reads the AutoCAD Registry for the current state of radio buttons in VPLAyersDlg
        /// </summary>
        public void readDefaultFromRegistry()
        {
            try
            {
                if (HostApplicationServices.Current != null)
                {
                    // Reads the current values of the "LayerTools" section
                    // from the user profile; if this section doesn't exist, it is created

                        IConfigurationSection sect = Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager.OpenCurrentProfile();
                        // The subsection is opened without checking, so a profile without
                        // "Dialogs" lands in the catch block and is rethrown.
                        IConfigurationSection subsect = sect.OpenSubsection("Dialogs");
                       
                        if (subsect.ContainsSubsection("LayerTools"))
                        {
                            IConfigurationSection dlgsect = subsect.OpenSubsection("LayerTools");
                            // The declared default applies per key when missing; the (int) cast throws if a
                            // stored value is of another type.
                            object obVS = dlgsect.ReadProperty("ISO_Vpfreeze", 2);
                            m_nISOVpState = (int)obVS;
                            obVS = dlgsect.ReadProperty("OFF_Vpfreeze", 0);
                            m_nOFFVpFreeze = (int)obVS;
                            
                            obVS = dlgsect.ReadProperty("OFF_BlockNesting", 1);
                            m_nOFFBlockNesting = (int)obVS;
                            
                            obVS = dlgsect.ReadProperty("FRZ_Vpfreeze", 1);
                            m_nFRZVpFreeze= (int)obVS;
                            
                            obVS = dlgsect.ReadProperty("FRZ_BlockNesting", 1);
                            m_nFRZBlockNesting = (int)obVS;
                       
                            obVS = dlgsect.ReadProperty("VPI_Layout", 1);
                            m_nVPILayout = (int)obVS;
                      
                            obVS = dlgsect.ReadProperty("VPI_BlockNesting", 1);
                            m_nVPIBlockNesting = (int)obVS;
                        }
                        else
                        {
                            // First run: no section exists yet, so the current static defaults are
                            // saved for this command only.
                            writeDefaultToRegistry();
                        }
                             
                }
            }
            catch
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_REGISTRY_ACCESS_PROBLEM"));
                // The error is rethrown after the message, so callers must handle it or the
                // command ends.
                throw;
            }

        }

        // Write the state of the current command to the Registry

        public void writeDefaultToRegistry()
        {
            try
            {

                if (HostApplicationServices.Current != null)
                {
                    // Writes the current values of the "LayerTools" section
                    // to the user profile, creating the section if needed

                    IConfigurationSection sect = Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager.OpenCurrentProfile();
                    IConfigurationSection subsect = sect.OpenSubsection("Dialogs");
                    IConfigurationSection dlgsect;

                    // Opening the section first keeps keys already written by the other commands.
                    if (subsect.ContainsSubsection("LayerTools"))
                    {
                        dlgsect = subsect.OpenSubsection("LayerTools");
                    }
                    else
                    {
                        dlgsect = subsect.CreateSubsection("LayerTools");
                    }
                    switch (m_command)
                    {
                        // LAYON and LAYCUR have no options to store and write nothing.
                        case LayerCommand.LAYON:
                        case LayerCommand.LAYCUR:
                            break;
                        case LayerCommand.LAYISO:
                            dlgsect.WriteProperty("ISO_Vpfreeze", m_nISOVpState);
                            break;
                        case LayerCommand.LAYOFF:
                            dlgsect.WriteProperty("OFF_Vpfreeze", m_nOFFVpFreeze);
                            dlgsect.WriteProperty("OFF_BlockNesting", m_nOFFBlockNesting);
                            break;
                        case LayerCommand.LAYFRZ:
                            dlgsect.WriteProperty("FRZ_Vpfreeze", m_nFRZVpFreeze);
                            dlgsect.WriteProperty("FRZ_BlockNesting", m_nFRZBlockNesting);
                            break;
                        case LayerCommand.LAYVPI:
                            dlgsect.WriteProperty("VPI_Layout", m_nVPILayout);
                            dlgsect.WriteProperty("VPI_BlockNesting", m_nVPIBlockNesting);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_REGISTRY_ACCESS_PROBLEM"));
                throw;
            }
        }
       
        //
        //             ---LAYERS TO TEXT SCREEN---
        // Gets the name layers and prints them in the text screen; false when the filter
        // prompt is cancelled, so the caller ends its command
        //
        public static bool ListLayersToTextScreen()
        {
            // Get the current database and its transaction manager
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            TransactionManager tm = acCurDb.TransactionManager;

            // Ask for the layer name filter
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptStringOptions pso = new PromptStringOptions(LocalResources.GetString("IDS_UTILS_ENTERLAYERNAME"));
            pso.AllowSpaces = true;

            PromptResult pr = ed.GetString(pso);
            if (pr.Status != PromptStatus.OK)
                return false;
            string layerWcMatch;
            // Empty input means all layers.
            if(pr.StringResult == "")
            {
                layerWcMatch = "*";
            }
            else
            {
                layerWcMatch = pr.StringResult;
            }

            List<string> layersList = new List<string>();
            // The first TextScr call switches to the text window before listing; the call at the
            // end is a second TextScr call.
            Autodesk.AutoCAD.Internal.Utils.TextScr();
            
            using (Transaction acTrans = tm.StartTransaction())
            {
                // Open LayerTable
                LayerTable lt = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;
                // Collect the names of all non-xref layers
                // that match the filter
                foreach (ObjectId ltrID in lt)
                {
                    LayerTableRecord ltr = acTrans.GetObject(ltrID, OpenMode.ForRead) as LayerTableRecord;
                    // Names containing '|' come from xrefs and are skipped; matching uses AutoCAD
                    // wildcard rules.
                    if (ltr.Name.IndexOf('|') == -1 && Autodesk.AutoCAD.Internal.Utils.WcMatch(ltr.Name, layerWcMatch))
                    {
                        layersList.Add(ltr.Name);
                    }
                }

                // Sorted with LayerNameCompare rather than the default string order.
                layersList.Sort(new LayerNameCompare());

                foreach (string layerName in layersList)
                {
                    ed.WriteMessage(layerName + "\n");
                }
                // The message is printed only when nothing matched.
                if (layersList.Count == 0)
                {
                    ed.WriteMessage(LocalResources.GetString("IDS_COPYTOLAYER_NONAMESFOUND") + "\n");
                }

            }
            Autodesk.AutoCAD.Internal.Utils.TextScr();
            return true;
        }
    }
}
