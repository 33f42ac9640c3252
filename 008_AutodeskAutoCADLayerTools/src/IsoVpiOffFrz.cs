/*
 * Runs the prompts and layer changes for the layer isolate, off, freeze and viewport-isolate
 * commands, picked by the LayerCommand given to the constructor. ISOSelecEntity only stores a
 * selection for IsolateLayer. OFF_FRZSelecEntity and VPI_SelectEntity hand each pick to
 * offVpiSubPromptMain, then prompt again until cancel or error. createLayerList turns the
 * selection or pick into layer ids that the off, lock, freeze and viewport-freeze routines consume
 * and then clear. Settings live in LayerToolsUtils static fields, and each change pushes an
 * UndoObject that the Undo keyword pops.
 */
using System;
using System.Collections.Specialized;
using System.Collections;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Exception = System.Exception;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;
using LayerUtilities = Autodesk.AutoCAD.Internal.LayerUtilities;

namespace Autodesk.AutoCAD.LayerTools
{

    /// <summary>
    /// One instance serves one command run. The constructor fixes the command kind and the editor,
    /// and the instance fields carry the picked objects, the pending layer ids and the undo stack
    /// between prompt handlers. m_ed comes from the document active at construction, while the
    /// other methods look up the active document again on each call.
    /// </summary>
    internal class IsoVpiOffFrz
    {

        /// <summary>
        /// Undo record pushed for each off, freeze or viewport-freeze action. It keeps one layer
        /// id, the kind of change and, for viewport isolation, the viewports whose freeze must be
        /// lifted. Off and freeze entries carry a single 0 in the viewport list, and
        /// offSubPromptUndo never reads it.
        /// </summary>
        public struct UndoObject
        {
            /// <summary>
            /// OFF marks a global change (off, or frozen under LAYFRZ) that is reverted through the
            /// layer record; VPFREEZE marks a per-viewport freeze that is reverted with
            /// ThawLayersInViewport.
            /// </summary>
            public enum UndoType
            {
                OFF = 1,
                VPFREEZE = 2
            };

            /// <summary>
            /// Only the first layer in m_arrLayerOffList at the time of the action is recorded, so
            /// undo restores just this one layer.
            /// </summary>
            public ObjectId objId;
            public UndoType uType;
            /// <summary>
            /// ObjectIds of the viewports frozen by vpiLayer, which vpiSubPromptUndo walks in turn;
            /// only the viewport-isolate undo path reads it.
            /// </summary>
            public ArrayList viewportIds;

            public UndoObject(ObjectId id, UndoType ut, ArrayList vportIds)
            {
                this.objId = id;
                this.uType = ut;
                this.viewportIds = vportIds;
            }
        };

        /// <summary>
        /// Selection from ISOSelecEntity. createLayerList reads it only for LAYISO, and it is set
        /// back to null after each operation, on cancel and on prompt errors.
        /// </summary>
        private SelectionSet m_sset = null;
        private Editor m_ed = null;
        /// <summary>
        /// Layer table ids that the next operation changes, appended by createLayerList. Every
        /// consumer clears it in a finally block or on cancel, so one run's layers never carry into
        /// the next pick.
        /// </summary>
        private ArrayList m_arrLayerOffList = new ArrayList();
        /// <summary>
        /// Undo stack of UndoObject values. Entries are appended at the end and the Undo keyword
        /// removes the last one, so actions are undone newest first.
        /// </summary>
        public ArrayList m_arrOldObjIdList = new ArrayList();
        /// <summary>
        /// Fixed name of the layer state that SaveLayerState replaces on each call, so only the
        /// latest isolation snapshot is kept.
        /// </summary>
        public const string ISOLayerStateName = "_LAYISO_STATE";
        /// <summary>
        /// Registered application name under which SaveLayerState stores the layout and viewport
        /// handles as XData.
        /// </summary>
        public const string RegAppName = "AcLayerTools";
        /// <summary>
        /// Entity picked by the off, freeze or viewport-isolate prompts, or the enclosing block
        /// reference when block nesting is set; createLayerList reads its layer.
        /// </summary>
        private ObjectId m_ObjId = new ObjectId();
        /// <summary>
        /// Both regen values are handed unchanged to LayerUtilities.RegenLayers after layers are
        /// locked or thawed; m_regenPending is read once, in the constructor.
        /// </summary>
        private int m_regenPending = 0;
        private int m_regenRequired = 1;
        private LayerCommand m_command;
        /// <summary>
        /// Scratch list of layer ids for one RegenLayers call; it is emptied right after each call.
        /// </summary>
        private ArrayList m_modifiedLayers = new ArrayList();
        private LayerToolsUtils util;

        // -----------------------------------------------------
        // CONSTRUCTOR
        // -----------------------------------------------------
        public IsoVpiOffFrz(LayerCommand command)
        {
            m_command = command;
            // The editor is captured once, and every prompt and message of this instance goes to
            // it.
            m_ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The pending-regen value is sampled before this instance changes any layer, and it is
            // reused for every later regen call.
            m_regenPending = LayerUtilities.RegenPending;
            util = new LayerToolsUtils(command);
        }

        // -----------------------------------------------------
        // ISOLATE :: SELECT ENTITIES TO ISOLATE
        // -----------------------------------------------------
        public bool ISOSelecEntity()
        {
            // Stored settings are loaded first, so the banner below and the keyword handlers
            // reflect the saved isolation mode.
            util.readDefaultFromRegistry();

            // m_nISOVpState 2 means lock and fade, 1 means freeze in the current viewport, and any
            // other value means turn off. The banner reports the saved mode, and in lock mode it
            // also shows the LAYLOCKFADECTL value.
            if (LayerToolsUtils.m_nISOVpState == 2)
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_ISO_SETTINGS_PREVIOUS") + "\n", LocalResources.GetString("IDS_ISO_LOCK_BEHAVIOR"), LocalResources.GetString("IDS_ISO_FADE_KEYWORD"), Application.GetSystemVariable("LAYLOCKFADECTL"));
            }
            else if (LayerToolsUtils.m_nISOVpState == 1)
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_ISO_SETTINGS_PREVIOUS") + "\n", LocalResources.GetString("IDS_ISO_HIDE_BEHAVIOR"), LocalResources.GetString("IDS_ISO_VIEWPORTS_KEYWORD"), LocalResources.GetString("IDS_LAYERTOOLS_VPFREEZE_KEYWORD_LOCAL"));
            }
            else
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_ISO_SETTINGS_PREVIOUS") + "\n", LocalResources.GetString("IDS_ISO_HIDE_BEHAVIOR"), LocalResources.GetString("IDS_ISO_VIEWPORTS_KEYWORD"), LocalResources.GetString("IDS_LAYERTOOLS_OFF_KEYWORD_LOCAL"));
            }

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = LocalResources.GetString("IDS_ISO_MAIN_PROMPT");
            // The localized display text is paired with the global names Settings and Options, and
            // the Options entry is then passed to hidePrompt.
            pso.SetKeywords(LocalResources.GetString("IDS_ISO_MAIN_KEYWORD_LOCAL"), "Settings Options");
            IEnumerator keywords = pso.Keywords.GetEnumerator();
            util.hidePrompt(keywords, "Options");
            // Any keyword typed at the selection prompt opens the isolation behavior subprompt in
            // isoKeywordInput. Unknown text is answered by isoUnknownInput.
            pso.KeywordInput += new SelectionTextInputEventHandler(isoKeywordInput);
            pso.UnknownInput += new SelectionTextInputEventHandler(isoUnknownInput);

            PromptSelectionResult ss = null;
            try
            {
                // If GetSelection throws, the method reports that nothing was selected and returns
                // false without touching m_sset.
                ss = m_ed.GetSelection(pso);
            }
            catch
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
                return false;
            }

            // OK keeps the set for createLayerList through IsolateLayer. Cancel also empties the
            // pending layer list, and any other status just drops the selection.
            if (ss.Status == PromptStatus.OK)
            {
                m_sset = ss.Value;
                return true;
            }
            else if (ss.Status == PromptStatus.Cancel)
            {
                m_sset = null;
                m_arrLayerOffList.Clear();
                return false;
            }

            m_sset = null;
            return false;
        }

        public bool OFF_FRZSelecEntity(bool bOFFiniPrompt)
        {
            util.readDefaultFromRegistry();
            // nestingType picks the kind of pick prompt: 1 (block) and 2 (entity) use a
            // nested-entity prompt, and 0 uses a plain entity prompt. Which stored value is read
            // depends on whether the command is LAYOFF or LAYFRZ.
            int nestingType = 0;
            if (m_command == LayerCommand.LAYOFF)
                nestingType = LayerToolsUtils.m_nOFFBlockNesting;
            else
                nestingType = LayerToolsUtils.m_nFRZBlockNesting;

            // The settings banner appears only on the first call. Each repeat call made after a
            // pick passes false, so the banner is not shown again.
            if (bOFFiniPrompt)
            {
                string state = string.Empty;
                string nesting = string.Empty;

                if (m_command == LayerCommand.LAYOFF)
                {
                    if (LayerToolsUtils.m_nOFFVpFreeze == 1)
                        state = LocalResources.GetString("IDS_LAYERTOOLS_VPFREEZE_KEYWORD_LOCAL");
                    else
                        state = LocalResources.GetString("IDS_LAYERTOOLS_OFF_KEYWORD_LOCAL");

                    if (LayerToolsUtils.m_nOFFBlockNesting == 1)
                        nesting = LocalResources.GetString("IDS_LAYERTOOLS_BLOCK_KEYWORD_LOCAL");
                    else if (LayerToolsUtils.m_nOFFBlockNesting == 2)
                    {
                        nesting = LocalResources.GetString("IDS_LAYERTOOLS_ENTITY_KEYWORD_LOCAL");
                        nestingType = 2;
                    }
                    else
                        nesting = LocalResources.GetString("IDS_LAYERTOOLS_NONE_KEYWORD_LOCAL");
                }
                else
                {
                    if (LayerToolsUtils.m_nFRZVpFreeze == 1)
                        state = LocalResources.GetString("IDS_LAYERTOOLS_VPFREEZE_KEYWORD_LOCAL");
                    else
                        state = LocalResources.GetString("IDS_LAYERTOOLS_OFF_KEYWORD_LOCAL");

                    if (LayerToolsUtils.m_nFRZBlockNesting == 1)
                        nesting = LocalResources.GetString("IDS_LAYERTOOLS_BLOCK_KEYWORD_LOCAL");
                    else if (LayerToolsUtils.m_nFRZBlockNesting == 2)
                    {
                        nesting = LocalResources.GetString("IDS_LAYERTOOLS_ENTITY_KEYWORD_LOCAL");
                        nestingType = 2;
                    }
                    else
                        nesting = LocalResources.GetString("IDS_LAYERTOOLS_NONE_KEYWORD_LOCAL");
                }

                m_ed.WriteMessage(string.Format("\n" + LocalResources.GetString("IDS_OFF_SETTINGS_PREVIOUS"), state, nesting));
            }

            // Nested picking is used for both 1 and 2, because block mode also needs the container
            // list that offVpiSubPromptMain uses to find the enclosing block reference.
            if (nestingType == 2 || nestingType == 1)
            {
                PromptNestedEntityResult ss = null;
                string strPrompt;
                if (m_command == LayerCommand.LAYOFF)
                    strPrompt = "\n" + string.Format(LocalResources.GetString("IDS_OFF_MAIN_PROMPT"));
                else
                    strPrompt = "\n" + string.Format(LocalResources.GetString("IDS_FRZ_MAIN_PROMPT"));
                // The global keywords Settings, Options and Undo are matched by name in
                // offVpiSubPromptMain; Options is handed to hidePrompt.
                PromptNestedEntityOptions prNestOp = new PromptNestedEntityOptions(strPrompt, "Settings Options Undo");
                IEnumerator keywords = prNestOp.Keywords.GetEnumerator();
                util.hidePrompt(keywords, "Options");
                try
                {
                    ss = m_ed.GetNestedEntity(prNestOp);
                }
                catch
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
                    return false;
                }

                // A finished pick, an empty Enter or a keyword starts another prompt round by
                // recursion, and this call then returns true whatever the later rounds return.
                // Cancel or error ends the loop with false.
                PromptStatus status = offVpiSubPromptMain(ss, nestingType);
                if (status == PromptStatus.OK || status == PromptStatus.None || status == PromptStatus.Keyword)
                {
                    OFF_FRZSelecEntity(false);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                PromptEntityResult ss = null;
                string strPrompt;
                if (m_command == LayerCommand.LAYOFF)
                    strPrompt = "\n" + string.Format(LocalResources.GetString("IDS_OFF_MAIN_PROMPT"));
                else
                    strPrompt = "\n" + string.Format(LocalResources.GetString("IDS_FRZ_MAIN_PROMPT"));
                PromptEntityOptions peo = new PromptEntityOptions(strPrompt, "Settings Options Undo");
                // Picks on locked layers are accepted, so a layer can still be turned off or
                // frozen while it is locked.
                peo.AllowObjectOnLockedLayer = true;
                IEnumerator keywords = peo.Keywords.GetEnumerator();
                util.hidePrompt(keywords, "Options");
                try
                {
                    ss = m_ed.GetEntity(peo);

                }
                catch
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
                    return false;
                }

                PromptStatus status = offVpiSubPromptMain(ss, nestingType);
                if (status == PromptStatus.OK || status == PromptStatus.None || status == PromptStatus.Keyword)
                {
                    OFF_FRZSelecEntity(false);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool VPI_SelectEntity(bool bVPIiniPrompt)
        {
            util.readDefaultFromRegistry();

            // Viewport isolation needs a layout tab. With TileMode on (model space) the method
            // reports this and returns false.
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            if (db.TileMode)
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_VPI_TILEMODE_NOT_0"));
                return false;
            }
            else
            {
                TransactionManager myTM = db.TransactionManager;
                using (Transaction myT = myTM.StartTransaction())
                {
                    StringCollection specDxf = new StringCollection();
                    int nCond = 1;
                    // Only element 1 of the array returned by getBlockDef_ViewportList is used,
                    // and it serves as the viewport list counted below.
                    System.Collections.ArrayList m_arrViewportList = (System.Collections.ArrayList)util.getBlockDef_ViewportList(myT, specDxf, ref nCond)[1];
                    // Can't isolate if there isn't
                    // more than 2 viewports!
                    if (m_arrViewportList.Count < 3)
                    {
                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_VPI_VIEWPORT_LESS2"));
                        return false;
                    }
                    else
                    {
                        // Viewport number 1 is the paper space viewport of the layout. When it is
                        // current, the editor switches to model space in a floating viewport. If
                        // that throws, the method returns false and the transaction is disposed
                        // without commit.
                        Viewport vp = myT.GetObject(m_ed.CurrentViewportObjectId, OpenMode.ForRead) as Viewport;
                        if (vp.Number == 1)
                        {
                            try
                            {
                                m_ed.SwitchToModelSpace();
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception)
                            {
                                return false;
                            }
                        }
                    }
                    // This transaction changes nothing in the database; committing only closes the
                    // read.
                    myT.Commit();
                }
                // Starting the selection prompting session.
                if (bVPIiniPrompt == true)
                {
                    string layout = string.Empty, nesting = string.Empty;
                    // m_nVPILayout 1 limits the freeze to the current layout's viewports, and any
                    // other value means all layouts. The block nesting setting picks the prompt
                    // kind below, as for off and freeze.
                    if (LayerToolsUtils.m_nVPILayout == 1)
                        layout = LocalResources.GetString("IDS_VPI_CURRENT_KEYWORD_LOCAL");
                    else
                        layout = LocalResources.GetString("IDS_VPI_ALL_KEYWORD_LOCAL");

                    if (LayerToolsUtils.m_nVPIBlockNesting == 1)
                        nesting = LocalResources.GetString("IDS_LAYERTOOLS_BLOCK_KEYWORD_LOCAL");
                    else if (LayerToolsUtils.m_nVPIBlockNesting == 2)
                        nesting = LocalResources.GetString("IDS_LAYERTOOLS_ENTITY_KEYWORD_LOCAL");
                    else
                        nesting = LocalResources.GetString("IDS_LAYERTOOLS_NONE_KEYWORD_LOCAL");
                    m_ed.WriteMessage("\n" + string.Format(LocalResources.GetString("IDS_VPI_SETTINGS_PREVIOUS"), layout, nesting));
                }
                if (LayerToolsUtils.m_nVPIBlockNesting == 2 || LayerToolsUtils.m_nVPIBlockNesting == 1)
                {
                    PromptNestedEntityResult ss = null;
                    try
                    {
                        PromptNestedEntityOptions peo = new PromptNestedEntityOptions("\n" + LocalResources.GetString("IDS_VPI_MAIN_PROMPT"), "Settings Options Undo");
                        IEnumerator keywords = peo.Keywords.GetEnumerator();
                        util.hidePrompt(keywords, "Options");
                        ss = m_ed.GetNestedEntity(peo);
                    }
                    catch
                    {
                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
                        return false;
                    }

                    // This is the same loop as in OFF_FRZSelecEntity: the pick or keyword is
                    // handled, then the method calls itself without the banner until cancel or
                    // error.
                    PromptStatus status = offVpiSubPromptMain(ss, LayerToolsUtils.m_nVPIBlockNesting);
                    if (status == PromptStatus.OK || status == PromptStatus.None || status == PromptStatus.Keyword)
                    {
                        VPI_SelectEntity(false);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    PromptEntityResult ss = null;
                    try
                    {
                        PromptEntityOptions peo = new PromptEntityOptions("\n" + LocalResources.GetString("IDS_VPI_MAIN_PROMPT"), "Settings Options Undo");
                        IEnumerator keywords = peo.Keywords.GetEnumerator();
                        util.hidePrompt(keywords, "Options");
                        ss = m_ed.GetEntity(peo);
                    }
                    catch
                    {
                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
                        return false;
                    }

                    PromptStatus status = offVpiSubPromptMain(ss, LayerToolsUtils.m_nVPIBlockNesting);
                    if (status == PromptStatus.OK || status == PromptStatus.None || status == PromptStatus.Keyword)
                    {
                        VPI_SelectEntity(false);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

        }

        // -----------------------------------------------------
        // ISOLATE :: KEYWORD INPUT & UNKNOWN INPUT EVENTS
        // -----------------------------------------------------
        private void isoKeywordInput(object sender, SelectionTextInputEventArgs e)
        {
            // Runs from the selection prompt's KeywordInput event and asks whether isolation
            // should lock or turn off the other layers. The default follows the saved state: Lock
            // for 2, Off otherwise.
            PromptKeywordOptions vpStylePrompt = new PromptKeywordOptions("");
            String strKeywords = "\n" + LocalResources.GetString("IDS_ISO_BEHAVIOR_PROMPT");
            vpStylePrompt.SetMessageAndKeywords(strKeywords, "Off Lock");
            if (LayerToolsUtils.m_nISOVpState == 2)
                vpStylePrompt.Keywords.Default = "Lock";
            else
                vpStylePrompt.Keywords.Default = "Off";
            PromptResult prStyle = m_ed.GetKeywords(vpStylePrompt);
            if (prStyle.Status == PromptStatus.OK)
            {
                if (prStyle.StringResult.CompareTo("Lock") == 0)
                {
                    // When the current viewport uses a 3D visual style and the command version is
                    // above 1, a task dialog decides the outcome. Answer 1001 switches the
                    // viewport to a 2D style and continues with the fade prompt. Answer 1002 sets
                    // lock mode without asking for a fade value or saving settings, and any other
                    // answer changes nothing.
                    if (EditorVisualStyle.IsVS3dType && Autodesk.AutoCAD.Internal.Utils.GetCommandVersion() > 1)
                    {
                        Autodesk.Windows.TaskDialog taskDialog = Autodesk.Windows.TaskDialog.CreateFromFile(Autodesk.AutoCAD.Internal.AcadTaskDialogs.Source(), Autodesk.AutoCAD.Internal.AcadTaskDialogs.LayerToolsIncompatibleVisualStyle, null);
                        int iAnswer = taskDialog.Show(Application.MainWindow.Handle);
                        if (iAnswer == 1001)
                        {
                            EditorVisualStyle.setCvpVS2d();
                            vpLockFadePrompt();
                        }
                        else if (iAnswer == 1002)
                        {
                            LayerToolsUtils.m_nISOVpState = 2;

                        }
                    }
                    else
                    {
                        vpLockFadePrompt();
                    }


                }
                else if (prStyle.StringResult.CompareTo("Off") == 0)
                {
                    // Off leads to the Vpfreeze/Off choice, which under LAYISO sets m_nISOVpState
                    // to 1 or 0.
                    vpFreezeOffPrompt();
                }
            }
        }

        /// <summary>
        /// Asks for the locked-layer fade value between 0 and 90, with the current LAYLOCKFADECTL
        /// as default. On OK the value is written back, lock mode (state 2) is chosen and settings
        /// are saved; on cancel nothing changes. Example: entering 50 sets LAYLOCKFADECTL to 50 and
        /// m_nISOVpState to 2.
        /// </summary>
        private PromptStatus vpLockFadePrompt()
        {
            int iCurrentValue = 90;
            int iLowerLimit = 0;
            // Starting the current value
            int iDefault = (short)Application.GetSystemVariable("LAYLOCKFADECTL");
            PromptIntegerOptions pio = new PromptIntegerOptions("");
            pio.Message = string.Format(LocalResources.GetString("IDS_ISO_FADE_PROMPT"), iLowerLimit, iCurrentValue);
            pio.AllowNegative = false;
            // Despite its name, iCurrentValue is the upper bound of the accepted range, not the
            // current setting.
            pio.UpperLimit = iCurrentValue;
            pio.LowerLimit = iLowerLimit;
            pio.DefaultValue = iDefault;
            PromptIntegerResult pr = m_ed.GetInteger(pio);
            if (pr.Status == PromptStatus.OK)
            {
                iDefault = pr.Value;
                Application.SetSystemVariable("LAYLOCKFADECTL", (short)iDefault);
                LayerToolsUtils.m_nISOVpState = 2;
                util.writeDefaultToRegistry();
            }
            return pr.Status;
        }

        private void isoUnknownInput(object sender, SelectionTextInputEventArgs e)
        {
            e.SetErrorMessage("");
        }

        // -----------------------------------------------------
        // ISOLATE :: CORE FUNCTIONS
        // -----------------------------------------------------
        // Saving a named layer state
        public void SaveLayerState()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            TransactionManager myTM = db.TransactionManager;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            using (Transaction myT = myTM.StartTransaction())
            {
                // Any earlier snapshot under the same name is deleted first, so only the latest
                // snapshot remains under that name.
                if (db.LayerStateManager.HasLayerState(ISOLayerStateName) == true)
                    db.LayerStateManager.DeleteLayerState(ISOLayerStateName);
                // The masks capture on/off, frozen and locked flags and both viewport freeze
                // flags, taken relative to the current viewport.
                db.LayerStateManager.SaveLayerState(ISOLayerStateName, LayerStateMasks.On | LayerStateMasks.Frozen | LayerStateMasks.Locked | LayerStateMasks.NewViewport | LayerStateMasks.CurrentViewport, ed.CurrentViewportObjectId);
                myT.Commit();
            }
            // Using a Regapp and XData to save the viewport oldlayout where the
            // isolation operation took place and its associated vport handle
            using (Transaction myT = myTM.StartTransaction())
            {
                // strH stays "0" when there is no current viewport; otherwise it holds the
                // viewport's handle as hexadecimal text.
                string strH = "0";
                if (ed.CurrentViewportObjectId != ObjectId.Null)
                {
                    DBObject dbO = myT.GetObject(ed.CurrentViewportObjectId, OpenMode.ForRead);
                    strH = dbO.Handle.ToString();
                }
                ObjectId layoutId = LayoutManager.Current.GetLayoutId(LayoutManager.Current.CurrentLayout);
                DBObject dbLayout = myT.GetObject(layoutId, OpenMode.ForRead);

                // XData may only name a registered application, so the regapp record is created
                // and added to the transaction before the dictionary's XData is set.
                RegAppTable rt = myT.GetObject(db.RegAppTableId, OpenMode.ForWrite) as RegAppTable;
                if (rt.Has(RegAppName) == false)
                {
                    RegAppTableRecord rtr = new RegAppTableRecord();
                    rtr.Name = RegAppName;
                    rt.Add(rtr);
                    myT.AddNewlyCreatedDBObject(rtr, true);
                }


                // The XData goes on the layer states dictionary itself and holds two strings in
                // order: the layout handle, then the viewport handle. A state was just saved, so
                // the dictionary exists when its id is requested without creation.
                ObjectId objIdDict = db.LayerStateManager.LayerStatesDictionaryId(false);
                DBDictionary dict = myT.GetObject(objIdDict, OpenMode.ForWrite) as DBDictionary;
                // <layout handle> <viewport handle>
                dict.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, RegAppName),
                                                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, dbLayout.Handle.ToString()),
                                                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, strH));

                myT.Commit();
            }
        }

        // Isolating the layer
        public void IsolateLayer()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            TransactionManager myTM = db.TransactionManager;
            using (Transaction myT = myTM.StartTransaction())
            {
                try
                {
                    // CVPORT is 1 while paper space itself is active. The viewport freeze branch
                    // therefore needs a layout tab, a current floating viewport and state 1.
                    // Example: state 1 in model space fails the first test, is not 2, and falls
                    // through to turning layers off.
                    short shTileMode = (short)Application.GetSystemVariable("CVPORT");
                    if (db.TileMode == false && shTileMode != 1 && LayerToolsUtils.m_nISOVpState == 1)
                    {
                        IsolateLayersByFre(myT);
                    }
                    else if (LayerToolsUtils.m_nISOVpState == 2)
                    {
                        IsolateLayersByLck(myT);
                    }
                    else
                    {
                        IsolateLayesByOff(myT);
                    }
                    // Settings are saved only after the layer changes commit. On any exception the
                    // error is reported and nothing is committed.
                    myT.Commit();
                    util.writeDefaultToRegistry();
                }
                catch
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                    myT.Dispose();
                }
                finally
                {
                    // Both are cleared in every case, so a later pick starts with an empty layer
                    // list and no stale selection.
                    m_arrLayerOffList.Clear();
                    m_sset = null;
                }
            }
        }

        /// <summary>
        /// Turns off every layer that was not selected for isolation. Example: with layers 0, A, B
        /// and C and objects selected on A and B, layers 0 and C are turned off.
        /// </summary>
        private void IsolateLayesByOff(Transaction myT)
        {
            ArrayList layerName = createLayerList();
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            string strClayer = Application.GetSystemVariable("CLAYER") as String;
            foreach (ObjectId objId in m_arrLayerOffList)
            {
                LayerTableRecord ltr = (LayerTableRecord)myT.GetObject(objId, OpenMode.ForWrite, false);
                ltr.IsOff = true;

                // When the current layer is among those turned off, the first selected layer
                // becomes current instead. The name match ignores case, and strClayer is updated
                // for the final message.
                if (db.Clayer == objId)
                {
                    // If the current layer was turned off for obvious reason
                    // (and we don't want that) so we need to be
                    // current on something else.
                    LayerTable tbl = (LayerTable)myT.GetObject(db.LayerTableId, OpenMode.ForRead, false);
                    foreach (ObjectId objTrId in tbl)
                    {
                        LayerTableRecord record = myT.GetObject(objTrId, OpenMode.ForRead) as LayerTableRecord;
                        if (string.Compare(record.Name, layerName[0] as string, true) == 0)
                        {
                            strClayer = record.Name;
                            db.Clayer = objTrId;
                            break;
                        }
                    }

                }
            }
            string strDisplayString;
            // The plural message gets the number of selected layers and the current layer name,
            // for example 3 and "A"; the single form gets the one selected layer's name.
            if (layerName.Count > 1)
                strDisplayString = string.Format(LocalResources.GetString("IDS_ISO_FINAL_STRING_PLURAL"), layerName.Count, strClayer);
            else
                strDisplayString = string.Format(LocalResources.GetString("IDS_ISO_FINAL_STRING_SINGLE"), (layerName[0] as string));
            m_ed.WriteMessage("\n" + strDisplayString);
        }

        /// <summary>
        /// Follows the same steps as IsolateLayesByOff, except the layers are locked and then
        /// exactly the locked layer ids are passed to RegenLayers.
        /// </summary>
        private void IsolateLayersByLck(Transaction myT)
        {

            ArrayList layerName = createLayerList();
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            string strClayer = Application.GetSystemVariable("CLAYER") as String;

            foreach (ObjectId objId in m_arrLayerOffList)
            {
                m_modifiedLayers.Add(objId);
                LayerTableRecord ltr = (LayerTableRecord)myT.GetObject(objId, OpenMode.ForWrite, false);
                ltr.IsLocked = true;

                if (db.Clayer == objId)
                {
                    // If the current layer was locked
                    // (and we don't want that) so we need to be
                    // current on something else.
                    LayerTable tbl = (LayerTable)myT.GetObject(db.LayerTableId, OpenMode.ForRead, false);
                    foreach (ObjectId objTrId in tbl)
                    {
                        LayerTableRecord record = myT.GetObject(objTrId, OpenMode.ForRead) as LayerTableRecord;
                        if (string.Compare(record.Name, layerName[0] as string, true) == 0)
                        {
                            strClayer = record.Name;
                            db.Clayer = objTrId;
                            break;
                        }
                    }

                }
            }

            if (m_modifiedLayers.Count > 0)
            {
                // m_modifiedLayers is turned into an ObjectId array for one regen call and emptied
                // afterward.
                LayerUtilities.RegenLayers((ObjectId[])m_modifiedLayers.ToArray(typeof(ObjectId)), m_regenPending, m_regenRequired);
                m_modifiedLayers.Clear();
            }
            string strDisplayString;
            if (layerName.Count > 1)
                strDisplayString = string.Format(LocalResources.GetString("IDS_ISO_FINAL_STRING_PLURAL"), layerName.Count, strClayer);
            else
                strDisplayString = string.Format(LocalResources.GetString("IDS_ISO_FINAL_STRING_SINGLE"), (layerName[0] as string));
            m_ed.WriteMessage("\n" + strDisplayString);
        }

        /// <summary>
        /// Freezes every non-selected layer in the current viewport only, leaving each layer's
        /// global state as it was. The viewport is opened for write even when it sits on a locked
        /// layer.
        /// </summary>
        private void IsolateLayersByFre(Transaction myT)
        {
            ArrayList layerName = createLayerList();
            Viewport vp = (Viewport)myT.GetObject(Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId, OpenMode.ForWrite, false, true);
            vp.FreezeLayersInViewport(m_arrLayerOffList.GetEnumerator());
            string strDisplayString;
            if (layerName.Count > 1)
                strDisplayString = string.Format(LocalResources.GetString("IDS_ISO_VP_FINAL_STRING_PLURAL"), layerName.Count);
            else
                strDisplayString = string.Format(LocalResources.GetString("IDS_ISO_VP_FINAL_STRING_SINGLE"), (layerName[0] as string));
            m_ed.WriteMessage("\n" + strDisplayString);

        }

        // -----------------------------------------------------
        // OFF :: CORE FUNCTION
        // -----------------------------------------------------
        private PromptStatus vpFreezeOffPrompt()
        {
            // Asks whether the command should act per viewport or globally. The keywords and
            // default depend on the command: Vpfreeze/Off for LAYOFF and LAYISO, Freeze/Vpfreeze
            // for LAYFRZ. Example: LAYISO answering Vpfreeze sets m_nISOVpState to 1.
            PromptKeywordOptions vpStylePrompt = new PromptKeywordOptions("");
            String strKeywords = "\n";
            if (m_command == LayerCommand.LAYOFF)
            {
                strKeywords += LocalResources.GetString("IDS_ISO_VIEWPORT_PROMPT");
                vpStylePrompt.SetMessageAndKeywords(strKeywords, "Vpfreeze Off");
                if (LayerToolsUtils.m_nOFFVpFreeze == 1)
                    vpStylePrompt.Keywords.Default = "Vpfreeze";
                else
                    vpStylePrompt.Keywords.Default = "Off";
            }
            else if (m_command == LayerCommand.LAYFRZ)
            {
                strKeywords += LocalResources.GetString("IDS_LAYFRZ_VIEWPORT_PROMPT");
                vpStylePrompt.SetMessageAndKeywords(strKeywords, "Freeze Vpfreeze");
                if (LayerToolsUtils.m_nFRZVpFreeze == 1)
                    vpStylePrompt.Keywords.Default = "Vpfreeze";
                else
                    vpStylePrompt.Keywords.Default = "Freeze";
            }
            else if (m_command == LayerCommand.LAYISO)
            {
                strKeywords += LocalResources.GetString("IDS_ISO_VIEWPORT_PROMPT");
                vpStylePrompt.SetMessageAndKeywords(strKeywords, "Vpfreeze Off");
                if (LayerToolsUtils.m_nISOVpState == 1)
                    vpStylePrompt.Keywords.Default = "Vpfreeze";
                else
                    vpStylePrompt.Keywords.Default = "Off";
            }
            PromptResult prStyle = m_ed.GetKeywords(vpStylePrompt);
            if (prStyle.Status == PromptStatus.OK)
            {
                // Freeze maps only under LAYFRZ, while Off and Vpfreeze map per command. An answer
                // with no match for the command leaves the settings unchanged, but they are still
                // saved.
                if (m_command == LayerCommand.LAYFRZ && prStyle.StringResult.CompareTo("Freeze") == 0)
                {
                    LayerToolsUtils.m_nFRZVpFreeze = 0;
                }
                else if (prStyle.StringResult.CompareTo("Off") == 0)
                {

                    if (m_command == LayerCommand.LAYOFF)
                        LayerToolsUtils.m_nOFFVpFreeze = 0;
                    else if (m_command == LayerCommand.LAYISO)
                        LayerToolsUtils.m_nISOVpState = 0;
                }
                else if (prStyle.StringResult.CompareTo("Vpfreeze") == 0)
                {
                    if (m_command == LayerCommand.LAYOFF)
                        LayerToolsUtils.m_nOFFVpFreeze = 1;
                    else if (m_command == LayerCommand.LAYFRZ)
                        LayerToolsUtils.m_nFRZVpFreeze = 1;
                    else if (m_command == LayerCommand.LAYISO)
                        LayerToolsUtils.m_nISOVpState = 1;

                }
                util.writeDefaultToRegistry();
            }
            return prStyle.Status;
        }


        /// <summary>
        /// Freezes all pending layers in the current viewport but records only the first, as
        /// VPFREEZE with a single 0 as viewport list. Its undo thaws that layer in whichever
        /// viewport is current at undo time, and ltr only supplies the name for the message.
        /// </summary>
        private void makeLayerVpfreeze(Transaction myT, LayerTableRecord ltr)
        {
            Viewport vp = (Viewport)myT.GetObject(Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId, OpenMode.ForWrite, false, true);
            vp.FreezeLayersInViewport(m_arrLayerOffList.GetEnumerator());
            ArrayList arrVp = new ArrayList();
            arrVp.Add(0);
            UndoObject undoObject = new UndoObject((ObjectId)m_arrLayerOffList[0], UndoObject.UndoType.VPFREEZE, arrVp);
            m_arrOldObjIdList.Add(undoObject);
            if (m_command == LayerCommand.LAYOFF || m_command == LayerCommand.LAYFRZ)
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_FRZ_CURRENT_TURNED_VPFREEZE") + "\n", ltr.Name);
        }

        /// <summary>
        /// Acts only on the first pending layer. Under LAYFRZ the current layer cannot be frozen,
        /// so that case just reports. Otherwise the current layer changes only when getUserResponse
        /// returns true, and a declined answer records no undo entry.
        /// </summary>
        private void makeLayerOff(Transaction myT)
        {
            LayerTableRecord ltr = (LayerTableRecord)myT.GetObject((ObjectId)m_arrLayerOffList[0], OpenMode.ForWrite, false);

            if (Application.GetSystemVariable("CLAYER").ToString().CompareTo(ltr.Name) == 0)
            {
                if (m_command == LayerCommand.LAYFRZ)
                {
                    m_ed.WriteMessage("\n" + string.Format(LocalResources.GetString("IDS_FRZ_CURRENT_LAYER"), ltr.Name));
                    return;
                }
                else
                {
                    // Commands other than LAYOFF reach this point only when they are not LAYFRZ,
                    // and they use the freeze wording and IsFrozen.
                    string strWarning;
                    if (m_command == LayerCommand.LAYOFF)
                        strWarning = "\n" + string.Format(LocalResources.GetString("IDS_OFF_CURRENT_RES_OFF"), ltr.Name);
                    else
                        strWarning = "\n" + string.Format(LocalResources.GetString("IDS_FRZ_CURRENT_RES_OFF"), ltr.Name);

                    bool bResult = util.getUserResponse(strWarning, 0);
                    if (bResult)
                    {
                        if (m_command == LayerCommand.LAYOFF)
                        {
                            m_ed.WriteMessage("\n" + string.Format(LocalResources.GetString("IDS_OFF_CURRENT_TURNED_OFF"), ltr.Name));
                            ltr.IsOff = true;
                        }
                        else
                        {
                            m_ed.WriteMessage("\n" + string.Format(LocalResources.GetString("IDS_FRZ_CURRENT_TURNED_OFF"), ltr.Name));
                            ltr.IsFrozen = true;

                        }

                        ArrayList arrVp = new ArrayList();
                        arrVp.Add(0);
                        UndoObject undoObject = new UndoObject((ObjectId)m_arrLayerOffList[0], UndoObject.UndoType.OFF, arrVp);
                        m_arrOldObjIdList.Add(undoObject);
                    }
                }
            }
            else
            {
                // A layer that is not current is changed without confirmation: LAYOFF turns it
                // off, any other command freezes it, and an OFF entry is pushed.
                if (m_command == LayerCommand.LAYOFF)
                {
                    m_ed.WriteMessage("\n" + string.Format(LocalResources.GetString("IDS_OFF_CURRENT_TURNED_OFF"), ltr.Name));
                    ltr.IsOff = true;
                }
                else
                {
                    m_ed.WriteMessage("\n" + string.Format(LocalResources.GetString("IDS_FRZ_CURRENT_TURNED_OFF"), ltr.Name));
                    ltr.IsFrozen = true;
                }

                ArrayList arrVp = new ArrayList();
                arrVp.Add(0);
                UndoObject undoObject = new UndoObject((ObjectId)m_arrLayerOffList[0], UndoObject.UndoType.OFF, arrVp);
                m_arrOldObjIdList.Add(undoObject);
            }
        }

        // Creates an array with the names of the selected layers
        // and fills the list of layers to process
        private ArrayList createLayerList()
        {
            // Returns the names of the layers the user picked and appends matching layer table ids
            // to m_arrLayerOffList. For LAYISO the ids are every layer whose name findLayerInArray
            // does not find among the picked names; for off, freeze and viewport isolation they
            // are the picked layer itself.
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            TransactionManager myTM = db.TransactionManager;
            ArrayList arrLay = new ArrayList();
            using (Transaction myT = myTM.StartTransaction())
            {
                try
                {
                    if (m_command == LayerCommand.LAYISO)
                    {
                        // Each distinct layer name of the selected objects is kept once, and
                        // objects are opened even if erased.
                        ObjectId[] objIds = m_sset.GetObjectIds();
                        foreach (ObjectId objId in objIds)
                        {
                            Entity ent = (Entity)myTM.GetObject(objId, OpenMode.ForRead, true);
                            if (arrLay.Contains(ent.Layer) == false)
                                arrLay.Add(ent.Layer);
                        }
                    }
                    else if (m_command == LayerCommand.LAYOFF || m_command == LayerCommand.LAYFRZ || m_command == LayerCommand.LAYVPI)
                    {
                        // A pick on a hidden layer yields no name, so the layer scan adds no id,
                        // and offLayer's count check then skips all changes.
                        Entity ent = (Entity)myTM.GetObject(m_ObjId, OpenMode.ForRead, true);
                        LayerTableRecord record = myTM.GetObject(ent.LayerId, OpenMode.ForRead) as LayerTableRecord;
                        if (record.IsHidden == false)
                            arrLay.Add(ent.Layer);
                        else
                            m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_HIDDEN_LAYER"));
                    }

                    LayerTable tbl = (LayerTable)myT.GetObject(db.LayerTableId, OpenMode.ForRead, false);
                    // The scan covers every layer table record, so the ids come in layer table
                    // order rather than pick order.
                    foreach (ObjectId objTrId in tbl)
                    {
                        if (m_command == LayerCommand.LAYISO)
                        {
                            LayerTableRecord record = (LayerTableRecord)myT.GetObject(objTrId, OpenMode.ForRead, false);
                            string layName = record.Name;
                            if (util.findLayerInArray(arrLay, layName) == false)
                                m_arrLayerOffList.Add(objTrId);
                        }
                        else if (m_command == LayerCommand.LAYOFF || m_command == LayerCommand.LAYFRZ || m_command == LayerCommand.LAYVPI)
                        {
                            LayerTableRecord record = (LayerTableRecord)myT.GetObject(objTrId, OpenMode.ForRead, false);
                            string layName = record.Name;
                            if (util.findLayerInArray(arrLay, layName) == true)
                                m_arrLayerOffList.Add(objTrId);
                        }
                    }
                    myT.Commit();
                }
                catch
                {
                    // After an exception, the error is reported and the names gathered so far are
                    // still returned.
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                }
            }
            return arrLay;
        }

        // -----------------------------------------------------
        // OFFPA_VPI:: SUBFUNCTIONS
        // -----------------------------------------------------
        private PromptStatus offVpiSubPromptMain(PromptEntityResult ss, int nestingType)
        {
            // Checking the Selection status
            if (ss.Status == PromptStatus.OK)
            {
                // The picked entity is stored first. For block nesting (1) it is replaced by the
                // first container of the nested pick, unless that reference's definition comes
                // from an external or overlay reference. Entity nesting (2) keeps the picked
                // entity.
                m_ObjId = ss.ObjectId;
                if (nestingType == 1 && ss is PromptNestedEntityResult)
                {                  
                    PromptNestedEntityResult prNestedEntRes = ss as PromptNestedEntityResult;

                    ObjectId[] idArray = prNestedEntRes.GetContainers();
                    if (idArray.Length > 0)
                    {
                        ObjectId blkRef = idArray[0];
                        Database db = Application.DocumentManager.MdiActiveDocument.Database;
                        TransactionManager myTM = db.TransactionManager;
                        using (Transaction myT = myTM.StartTransaction())
                        {
                            BlockReference block = myT.GetObject(blkRef, OpenMode.ForRead, false) as BlockReference;
                            if (block != null)
                            {
                                BlockTableRecord btr = myT.GetObject(block.BlockTableRecord, OpenMode.ForRead, false) as BlockTableRecord;
                                if (btr != null && !btr.IsFromExternalReference && !btr.IsFromOverlayReference)
                                    m_ObjId = blkRef;
                            }
                        }
                    }
                }

                // A successful pick applies the layer change at once, so each pick in the prompt
                // loop becomes its own undo step.
                if (m_command == LayerCommand.LAYVPI)
                    vpiLayer();
                else
                    offLayer();
                return PromptStatus.OK;
            }
            else if (ss.Status == PromptStatus.Keyword)
            {
                // If settings keyword have been selected
                if (ss.StringResult.CompareTo("Settings") == 0)
                {
                    // If a subprompt is cancelled, Cancel is returned, which ends the prompt loop;
                    // any other outcome returns Keyword and the loop prompts again.
                    if (offSubPromptSetting() == PromptStatus.Cancel)
                        return PromptStatus.Cancel;
                }
                // If settings of blocks keyword have been selected
                else if (ss.StringResult.CompareTo("Options") == 0)
                {
                    // For viewport isolation, Options opens the settings menu; for off and freeze
                    // it opens the block nesting choice.
                    if (m_command == LayerCommand.LAYVPI)
                    {
                        if (offSubPromptSetting() == PromptStatus.Cancel)
                            return PromptStatus.Cancel;
                    }
                    else
                    {
                        if (offSubPromptOptions() == PromptStatus.Cancel)
                            return PromptStatus.Cancel;
                    }

                }
                // If undo keyword have been selected
                else if (ss.StringResult.CompareTo("Undo") == 0)
                {
                    // Undo takes back only the newest stack entry, using the viewport-aware
                    // variant for LAYVPI.
                    if (m_command == LayerCommand.LAYVPI)
                        vpiSubPromptUndo();
                    else
                        offSubPromptUndo();
                }
            }
            else if (ss.Status == PromptStatus.Error)
            {
                // On Error, a null StringResult is reported as nothing selected. The selection is
                // dropped either way, and the Error status ends the loop.
                if (ss.StringResult == null)
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
                m_sset = null;
            }
            else
            {
                // Any other status, such as Cancel or None, drops the selection and the pending
                // layers.
                m_sset = null;
                m_arrLayerOffList.Clear();
            }

            return ss.Status;
        }

        // Sub function for Settings keyword
        private PromptStatus offSubPromptSetting()
        {
            PromptKeywordOptions vpStylePrompt = new PromptKeywordOptions("");
            // Enter is allowed and returns None, which the prompt loop treats like success. For
            // viewport isolation the keywords are Layouts, Selection and Block, with Selection
            // passed to hidePrompt; for the other commands they are Viewports and Block.
            vpStylePrompt.AllowNone = true;
            String strKeywords = string.Empty;
            if (m_command == LayerCommand.LAYVPI)
            {
                strKeywords = "\n" + LocalResources.GetString("IDS_VPI_SETTINGS_TYPE");
                vpStylePrompt.SetMessageAndKeywords(strKeywords, "Layouts Selection Block");
                // Setting in a few things to push both prompts together.
                IEnumerator keywords = vpStylePrompt.Keywords.GetEnumerator();
                util.hidePrompt(keywords, "Selection");
            }
            else
            {
                strKeywords = "\n" + LocalResources.GetString("IDS_LAYERTOOLS_SETTINGS_TYPE");
                vpStylePrompt.SetMessageAndKeywords(strKeywords, "Viewports Block");
            }
            PromptResult prStyle = m_ed.GetKeywords(vpStylePrompt);
            // Each choice forwards to its own subprompt and returns that subprompt's status, so
            // cancelling there also cancels the pick loop.
            if (prStyle.Status == PromptStatus.OK)
            {
                if (prStyle.StringResult.CompareTo("Viewports") == 0)
                {
                    return vpFreezeOffPrompt();
                }
                else if (prStyle.StringResult.CompareTo("Block") == 0 || prStyle.StringResult.CompareTo("Selection") == 0)
                {
                    return offSubPromptOptions();
                }
                else if (prStyle.StringResult.CompareTo("Layouts") == 0)
                {
                    return offSubPromptLayouts();
                }
            }
            return prStyle.Status;
        }

        // Sub function for Options keyword
        private PromptStatus offSubPromptOptions()
        {
            // Asks for the block nesting mode: Block is 1, Entity is 2, None or anything else is
            // 0. Any command other than LAYOFF and LAYFRZ reads the viewport isolation default.
            // Example: LAYFRZ answering Entity sets m_nFRZBlockNesting to 2, so the next round
            // uses a nested pick.
            PromptKeywordOptions nestingType = new PromptKeywordOptions("");
            String strKeywords = "\n" + LocalResources.GetString("IDS_OFF_SETTINGS_BLOCK_NESTING");
            nestingType.SetMessageAndKeywords(strKeywords, "Block Entity None");
            if (m_command == LayerCommand.LAYOFF)
            {
                if (LayerToolsUtils.m_nOFFBlockNesting == 1)
                    nestingType.Keywords.Default = "Block";
                else if (LayerToolsUtils.m_nOFFBlockNesting == 2)
                    nestingType.Keywords.Default = "Entity";
                else
                    nestingType.Keywords.Default = "None";
            }
            else if (m_command == LayerCommand.LAYFRZ)
            {
                if (LayerToolsUtils.m_nFRZBlockNesting == 1)
                    nestingType.Keywords.Default = "Block";
                else if (LayerToolsUtils.m_nFRZBlockNesting == 2)
                    nestingType.Keywords.Default = "Entity";
                else
                    nestingType.Keywords.Default = "None";
            }
            else if (LayerToolsUtils.m_nVPIBlockNesting == 1)
                nestingType.Keywords.Default = "Block";
            else if (LayerToolsUtils.m_nVPIBlockNesting == 2)
                nestingType.Keywords.Default = "Entity";
            else
                nestingType.Keywords.Default = "None";

            PromptResult prStyle = m_ed.GetKeywords(nestingType);
            if (prStyle.Status == PromptStatus.OK)
            {
                if (m_command == LayerCommand.LAYOFF)
                {
                    if (prStyle.StringResult.CompareTo("Block") == 0)
                        LayerToolsUtils.m_nOFFBlockNesting = 1;
                    else if (prStyle.StringResult.CompareTo("Entity") == 0)
                        LayerToolsUtils.m_nOFFBlockNesting = 2;
                    else
                        LayerToolsUtils.m_nOFFBlockNesting = 0;
                }
                else if (m_command == LayerCommand.LAYFRZ)
                {
                    if (prStyle.StringResult.CompareTo("Block") == 0)
                        LayerToolsUtils.m_nFRZBlockNesting = 1;
                    else if (prStyle.StringResult.CompareTo("Entity") == 0)
                        LayerToolsUtils.m_nFRZBlockNesting = 2;
                    else
                        LayerToolsUtils.m_nFRZBlockNesting = 0;
                }
                else if (m_command == LayerCommand.LAYVPI)
                {
                    if (prStyle.StringResult.CompareTo("Block") == 0)
                        LayerToolsUtils.m_nVPIBlockNesting = 1;
                    else if (prStyle.StringResult.CompareTo("Entity") == 0)
                        LayerToolsUtils.m_nVPIBlockNesting = 2;
                    else
                        LayerToolsUtils.m_nVPIBlockNesting = 0;
                }

                // Settings are saved only when a keyword was chosen.
                util.writeDefaultToRegistry();
            }
            return prStyle.Status;
        }

        // Performing the Undo for Off and Freeze
        private void offSubPromptUndo()
        {
            // Reverts the newest entry for LAYOFF and LAYFRZ. Under other commands a non-empty
            // stack is left alone and nothing is reported.
            if (m_arrOldObjIdList.Count > 0)
            {
                if (m_command == LayerCommand.LAYOFF || m_command == LayerCommand.LAYFRZ)
                {
                    Database db = Application.DocumentManager.MdiActiveDocument.Database;
                    TransactionManager myTM = db.TransactionManager;
                    // indexEnd points at the newest entry; with three recorded actions it is 2.
                    int indexEnd = m_arrOldObjIdList.Count - 1;
                    using (Transaction myT = myTM.StartTransaction())
                    {
                        try
                        {
                            UndoObject undoObject = (UndoObject)m_arrOldObjIdList[indexEnd];
                            LayerTableRecord ltr = (LayerTableRecord)myT.GetObject(undoObject.objId, OpenMode.ForWrite, false);
                            switch (undoObject.uType)
                            {
                                // Thaws the recorded layer in the viewport that is current at undo
                                // time and regenerates that layer.
                                case UndoObject.UndoType.VPFREEZE:
                                    {
                                        Viewport vp = (Viewport)myT.GetObject(Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId, OpenMode.ForWrite, false, true);
                                        ArrayList arrVp = new ArrayList();
                                        arrVp.Add(undoObject.objId);
                                        vp.ThawLayersInViewport(arrVp.GetEnumerator());
                                        m_modifiedLayers.Add(undoObject.objId);
                                        LayerUtilities.RegenLayers((ObjectId[])m_modifiedLayers.ToArray(typeof(ObjectId)), m_regenPending, m_regenRequired);
                                        m_modifiedLayers.Clear();
                                    }
                                    break;
                                case UndoObject.UndoType.OFF:
                                    {
                                        // OFF entries are thawed and regenerated under LAYFRZ;
                                        // under LAYOFF the layer is only turned back on, with no
                                        // regen call.
                                        if (m_command == LayerCommand.LAYFRZ)
                                        {
                                            ltr.IsFrozen = false;
                                            m_modifiedLayers.Add(undoObject.objId);
                                            LayerUtilities.RegenLayers((ObjectId[])m_modifiedLayers.ToArray(typeof(ObjectId)), m_regenPending, m_regenRequired);
                                            m_modifiedLayers.Clear();
                                        }

                                        else
                                            ltr.IsOff = false;
                                    }
                                    break;
                            }
                            // The entry is removed only after the change succeeded. If an
                            // exception is reported below, the transaction is disposed without
                            // commit, so both the drawing and the stack stay as they were.
                            m_arrOldObjIdList.RemoveAt(indexEnd);
                            myT.Commit();
                        }
                        catch
                        {
                            m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                        }
                    }
                }
            }
            else
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_OFF_SETTINGS_ALL_UNDONE"));
            }
        }

        /// <summary>
        /// Pops the newest viewport-isolation entry: the recorded layer is thawed in each viewport
        /// listed in viewportIds and then regenerated. An entry with an empty viewport list only
        /// triggers the regen before it is removed. On an exception nothing is committed.
        /// </summary>
        private void vpiSubPromptUndo()
        {
            if (m_arrOldObjIdList.Count > 0)
            {
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                TransactionManager myTM = db.TransactionManager;
                int indexEnd = m_arrOldObjIdList.Count - 1;
                using (Transaction myT = myTM.StartTransaction())
                {
                    try
                    {
                        UndoObject undoObject = (UndoObject)m_arrOldObjIdList[indexEnd];
                        LayerTableRecord ltr = (LayerTableRecord)myT.GetObject(undoObject.objId, OpenMode.ForWrite, false);
                        foreach (ObjectId vpId in undoObject.viewportIds)
                        {
                            Viewport vp = (Viewport)myT.GetObject(vpId, OpenMode.ForWrite, false, true);
                            ArrayList arrVp = new ArrayList();
                            arrVp.Add(undoObject.objId);
                            vp.ThawLayersInViewport(arrVp.GetEnumerator());
                        }
                        m_modifiedLayers.Add(undoObject.objId);
                        LayerUtilities.RegenLayers((ObjectId[])m_modifiedLayers.ToArray(typeof(ObjectId)), m_regenPending, m_regenRequired);
                        m_modifiedLayers.Clear();
                        m_arrOldObjIdList.RemoveAt(indexEnd);
                        myT.Commit();
                    }
                    catch
                    {
                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                    }
                }
            }
            else
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_OFF_SETTINGS_ALL_UNDONE"));
            }
        }


        /// <summary>
        /// Chooses which viewports vpiLayer freezes in: Current sets m_nVPILayout to 1 (current
        /// layout only), and any other answer sets 0 (all layouts). Settings are saved only on OK.
        /// </summary>
        private PromptStatus offSubPromptLayouts()
        {
            PromptKeywordOptions vpStylePrompt = new PromptKeywordOptions("");
            String strKeywords = "\n" + LocalResources.GetString("IDS_VPI_LAYOUT_PROMPT");
            vpStylePrompt.SetMessageAndKeywords(strKeywords, "All Current");
            if (LayerToolsUtils.m_nVPILayout == 1)
                vpStylePrompt.Keywords.Default = "Current";
            else
                vpStylePrompt.Keywords.Default = "All";

            PromptResult prStyle = m_ed.GetKeywords(vpStylePrompt);
            if (prStyle.Status == PromptStatus.OK)
            {
                if (prStyle.StringResult.CompareTo("Current") == 0)
                    LayerToolsUtils.m_nVPILayout = 1;
                else
                    LayerToolsUtils.m_nVPILayout = 0;
                util.writeDefaultToRegistry();
            }
            return prStyle.Status;
        }

        // Performing function for Off keyword
        private void offLayer()
        {
            // Only the ids appended to m_arrLayerOffList are used here; an empty list skips all
            // changes.
            createLayerList();
            if (m_arrLayerOffList.Count > 0)
            {
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                TransactionManager myTM = db.TransactionManager;

                using (Transaction myT = myTM.StartTransaction())
                {
                    try
                    {
                        // Viewport freeze applies when a floating viewport is current on a layout
                        // and this command's vpfreeze setting is 1; otherwise the layer is turned
                        // off or frozen globally. Example: LAYFRZ with m_nFRZVpFreeze 1 in model
                        // space takes makeLayerOff and freezes the layer.
                        short shTileMode = (short)Application.GetSystemVariable("CVPORT");
                        bool bVPfreeze = LayerToolsUtils.m_nOFFVpFreeze == 1;
                        if (m_command == LayerCommand.LAYFRZ)
                            bVPfreeze = LayerToolsUtils.m_nFRZVpFreeze == 1;
                        if (db.TileMode == false && shTileMode != 1 && bVPfreeze != false)
                        {
                            LayerTableRecord ltr = (LayerTableRecord)myT.GetObject((ObjectId)m_arrLayerOffList[0], OpenMode.ForWrite, false);
                            // Freezing the current layer in a viewport is confirmed first. A
                            // declined answer changes nothing, but the transaction is still
                            // committed.
                            if (Application.GetSystemVariable("CLAYER").ToString().CompareTo(ltr.Name) == 0)
                            {
                                string strWarning = "\n" + string.Format(LocalResources.GetString("IDS_OFF_CURRENT_RES_VPFREEZE"), ltr.Name);
                                bool bResult = util.getUserResponse(strWarning, 0);
                                if (bResult)
                                {
                                    makeLayerVpfreeze(myT, ltr);
                                }
                            }
                            else
                            {
                                makeLayerVpfreeze(myT, ltr);
                            }
                        }
                        else
                        {
                            makeLayerOff(myT);
                        }
                        myT.Commit();
                    }
                    catch
                    {
                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                    }
                    finally
                    {
                        m_arrLayerOffList.Clear();
                        m_sset = null;
                    }
                }

            }
        }


        // Performing function for Vpi keyword
        private void vpiLayer()
        {
            // Freezes the picked layer in the viewports chosen by m_nVPILayout, records them in
            // one undo entry and reports the first picked layer name.
            ArrayList layerName = createLayerList();
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            TransactionManager myTM = db.TransactionManager;
            using (Transaction myT = myTM.StartTransaction())
            {
                try
                {
                    ArrayList arrVp = new ArrayList();
                    ObjectIdCollection idsVport;
                    if (LayerToolsUtils.m_nVPILayout == 1)
                    {
                        ObjectId layoutId = LayoutManager.Current.GetLayoutId(LayoutManager.Current.CurrentLayout);
                        Layout layout = (Layout)myT.GetObject(layoutId, OpenMode.ForRead);
                        idsVport = layout.GetViewports();
                    }
                    else
                        idsVport = db.GetViewports(false);

                    foreach (ObjectId vpId in idsVport)
                    {
                        // Acquire the viewport to be frozen
                        Viewport vport = (Viewport)myT.GetObject(vpId, OpenMode.ForWrite, false, true);
                        LayerTableRecord ltr = (LayerTableRecord)myT.GetObject(vport.LayerId, OpenMode.ForRead, false);
                        // Viewports on locked layers, paper space viewports (number 1) and the
                        // current viewport are skipped. Example: viewports numbered 1 to 4 with 3
                        // current give freezes in 2 and 4, and both ids go into the undo entry.
                        if (ltr.IsLocked == false && vport.Number != 1 && vpId != m_ed.CurrentViewportObjectId)
                        {
                            // Freezing the layer(s) in the viewport
                            vport.FreezeLayersInViewport(m_arrLayerOffList.GetEnumerator());
                            arrVp.Add(vpId);
                        }
                    }
                    // The undo entry is pushed even when no viewport qualified; undoing it then
                    // only regenerates the layer.
                    UndoObject undoObject = new UndoObject((ObjectId)m_arrLayerOffList[0], UndoObject.UndoType.VPFREEZE, arrVp);
                    m_arrOldObjIdList.Add(undoObject);
                    // When LAYOUTREGENCTL is 2, it is set to 0 and back to 2 before commit, which
                    // leaves its value unchanged.
                    int iRegenStatus = (short)Application.GetSystemVariable("LAYOUTREGENCTL");
                    if (iRegenStatus == 2)
                    {
                        Application.SetSystemVariable("LAYOUTREGENCTL", 0);
                        Application.SetSystemVariable("LAYOUTREGENCTL", iRegenStatus);
                    }
                    myT.Commit();
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_VPI_HAS_BEEN_FROZEN"), layerName[0] as string);
                }
                catch
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                }
                finally
                {
                    // The pending ids and selection are cleared whether or not the freeze
                    // succeeded.
                    m_arrLayerOffList.Clear();
                    m_sset = null;
                }
            }
        }
    }
}
