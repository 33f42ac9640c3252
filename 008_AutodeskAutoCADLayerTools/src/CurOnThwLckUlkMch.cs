/*
 * Implements layer commands on the active drawing: moving selected entities to the current layer,
 * turning on or thawing every layer, locking or unlocking the layer of a picked entity, and moving
 * a selection onto a destination layer given by picking, by the current layer or by a typed name.
 * Each public method starts its own transaction on the active document's database, changes
 * entities or layer table records, commits, and reports through the editor using localized
 * resource strings. The layer-state methods collect the ObjectIds of layers whose state actually
 * changed in m_modifiedLayers and pass them, with the regen values captured in the constructor, to
 * Internal.LayerUtilities.RegenLayers before clearing the list. The command given to the
 * constructor picks the branch that ON_THWEntity and LCK_ULKEntity take.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System.Collections;
using System.Collections.Specialized;
using System;
using Autodesk.AutoCAD.GraphicsInterface;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;

namespace Autodesk.AutoCAD.LayerTools
{
    /// <summary>
    /// The editor is captured once at construction, so messages and prompts go to the document that
    /// was active then, while each method fetches the database from whichever document is active
    /// when it runs.
    /// </summary>
    class CurOnThwLckUlkMch
    {
        SelectionSet m_sset;
        Editor m_ed;
        /// <summary>
        /// Set by LCK_ULKEntity to the entity picked at its prompt.
        /// </summary>
        ObjectId m_ObjId = new ObjectId();
        LayerCommand m_command;
        /// <summary>
        /// Both values are passed unchanged to every RegenLayers call made by this class.
        /// </summary>
        int m_regenPending, m_regenRequired;
        /// <summary>
        /// Built with the same command; supplies the keyword setup, the bool-returning prompts and
        /// the StringCollection-returning dialog used by the match-layer path.
        /// </summary>
        LayerToolsUtils util;
        /// <summary>
        /// ObjectIds of layers whose on, frozen or locked state was changed during the current
        /// call; it is handed to RegenLayers and then cleared so the next call starts empty.
        /// </summary>
        ArrayList m_modifiedLayers = new ArrayList();
        ArrayList m_arrLayerOffList = new ArrayList();
        /// <summary>
        /// RegenPending is read here once, so later regens use the value from construction time
        /// rather than a fresh read.
        /// </summary>
        public CurOnThwLckUlkMch(LayerCommand command)
        {
            m_command = command;
            m_ed = Application.DocumentManager.MdiActiveDocument.Editor;
            m_regenPending = Internal.LayerUtilities.RegenPending;
            m_regenRequired = 1; //needed so regenpending will not be written to stream when externalreference is edited
            util = new LayerToolsUtils(command);
        }

        /// <summary>
        /// Prompts for a selection in the current space, excluding objects on locked layers and
        /// paper space viewports, then moves each selected entity whose layer is not hidden onto
        /// the layer named by CLAYER. Returns true whenever the selection status was OK, even if
        /// the transaction failed and only the error message was printed; cancel, empty input,
        /// keyword and error statuses return false. Example: 5 entities selected, 2 on hidden
        /// layers, gives the hidden message with 2 and the plural result message with 3.
        /// </summary>
        public bool CURSelecEntity()
        {
            PromptSelectionOptions selectionOptions = new PromptSelectionOptions();
            selectionOptions.MessageForAdding = "\n" + LocalResources.GetString("IDS_CUR_MAIN_PROMPT");
            selectionOptions.RejectObjectsFromNonCurrentSpace = true;
            selectionOptions.RejectObjectsOnLockedLayers = true;
            selectionOptions.RejectPaperspaceViewport = true;
            PromptSelectionResult selRes = null;
            try
            {
                selRes = m_ed.GetSelection(selectionOptions);
            }
            catch
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
            }
            if (selRes.Status == PromptStatus.OK)
            {
                m_sset = selRes.Value;
                // CLAYER is read once before the loop, so every moved entity receives the same
                // layer name.
                string curLay = Convert.ToString(Application.GetSystemVariable("CLAYER"));
                ObjectId[] objIds = m_sset.GetObjectIds();

                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                TransactionManager tm = db.TransactionManager;

                using (Transaction acTrans = tm.StartTransaction())
                {
                    try
                    {
                        int nHidden = 0;
                        Entity ent;
                        LayerTableRecord layer;
                        foreach (ObjectId objId in objIds)
                        {
                            // The entity is opened for read, with erased objects allowed, and is
                            // only upgraded to write when it will actually change.
                            ent = (Entity)tm.GetObject(objId, OpenMode.ForRead, true);
                            // The entity's layer record supplies IsHidden, which decides whether
                            // the entity is moved or only counted.
                            layer = (LayerTableRecord)acTrans.GetObject(ent.LayerId, OpenMode.ForWrite, false);
                            if (!layer.IsHidden)
                            {
                                ent.UpgradeOpen();
                                ent.Layer = curLay;
                            }
                            else
                                nHidden++;
                        }
                        // If any step in the loop throws, the catch below prints the generic error
                        // and the transaction is disposed without this commit, so none of the
                        // layer changes from this call are kept.
                        acTrans.Commit();
                        if (nHidden > 0)
                            m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_CUR_HIDDEN_REMOVED"), nHidden);
                        // Count minus hidden is the number moved: above 1 uses the plural message,
                        // exactly 1 the singular one, and 0 prints no result line.
                        if (m_sset.Count - nHidden > 1)
                            m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_CUR_LAST_PROMPT1"), m_sset.Count - nHidden, curLay);
                        else if (m_sset.Count - nHidden == 1)
                            m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_CUR_LAST_PROMPT2"), curLay);
                    }
                    catch
                    {
                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                    }
                }
                return true;
            }
            else if (selRes.Status == PromptStatus.Cancel)
            {
                m_sset = null;
                return false;
            }
            else if (selRes.Status == PromptStatus.None)
            {
                m_sset = null;
                return false;
            }
            else if (selRes.Status == PromptStatus.Keyword)
                return false;
            else if (selRes.Status == PromptStatus.Error)
            {
                m_sset = null;
                return false;
            }
            return false;
        }
        /// <summary>
        /// For LAYON every layer is turned on, and for LAYTHW every layer except the current one is
        /// thawed; for any other command nothing changes but the transaction still commits and true
        /// is returned. Only layers whose state really flipped are regenerated. Returns false and
        /// rolls back all layer changes if anything throws.
        /// </summary>
        public bool ON_THWEntity()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            TransactionManager tm = db.TransactionManager;

            using (Transaction acTrans = tm.StartTransaction())
            {
                try
                {
                    // Open the Layer table for read
                    LayerTable acLyrTbl;
                    acLyrTbl = (LayerTable)acTrans.GetObject(db.LayerTableId,
                                                                 OpenMode.ForRead, false) as LayerTable;
                    if (m_command == LayerCommand.LAYON)
                    {
                        foreach (ObjectId acObjId in acLyrTbl)
                        {
                            LayerTableRecord acLyrTblRec = (LayerTableRecord)tm.GetObject(acObjId, OpenMode.ForWrite, false);

                            // The old state is checked before it is overwritten, so only layers
                            // that were off are queued for regen.
                            if (acLyrTblRec.IsOff)
                                m_modifiedLayers.Add(acObjId);
                            acLyrTblRec.IsOff = false;
                            // Turning a frozen layer on does not show its objects, so each frozen
                            // layer is named in a warning while it is still set on.
                            if (acLyrTblRec.IsFrozen)
                            {
                                ed.WriteMessage("\n" + LocalResources.GetString("IDS_OFF_WILLNOTDISPLAY"), acLyrTblRec.Name);
                            }
                        }
                        ed.WriteMessage("\n" + LocalResources.GetString("IDS_ON_ALL_TURNED_ON"));
                    }
                    else if (m_command == LayerCommand.LAYTHW)
                    {
                        foreach (ObjectId acObjId in acLyrTbl)
                        {
                            LayerTableRecord acLyrTblRec = (LayerTableRecord)tm.GetObject(acObjId, OpenMode.ForWrite, false);
                            // The record whose name equals CLAYER is skipped, leaving the current
                            // layer untouched; CLAYER is re-read on every iteration.
                            if (Convert.ToString(Application.GetSystemVariable("CLAYER")).CompareTo(acLyrTblRec.Name) != 0)
                            {        
                                if (acLyrTblRec.IsFrozen)
                                    m_modifiedLayers.Add(acObjId);
                                acLyrTblRec.IsFrozen = false;
                            }
                        }
                        ed.WriteMessage("\n" + LocalResources.GetString("IDS_THW_ALL_THAWED"));
                    }
                    // The regen runs inside the still-open transaction, before the commit.
                    if (m_modifiedLayers.Count > 0)
                        Internal.LayerUtilities.RegenLayers((ObjectId[])m_modifiedLayers.ToArray(typeof(ObjectId)), m_regenPending, m_regenRequired);
                    m_modifiedLayers.Clear();
                    acTrans.Commit();
                    return true;
                }
                catch
                {
                    ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                    return false;
                }
            }
        }
        /// <summary>
        /// Loops on a single-entity prompt that accepts objects on locked layers, which the unlock
        /// case needs. Enter without a pick or an exception from the prompt prints a message and
        /// prompts again; a pick changes the entity's layer and returns true; any other status,
        /// such as cancel, leaves the loop and returns false.
        /// </summary>
        public bool LCK_ULKEntity()
        {
            PromptEntityResult selRes = null;
            string strPrompt;
            // Any command other than LAYLCK gets the unlock prompt, though only LAYLCK and LAYULK
            // change anything below.
            if (m_command == LayerCommand.LAYLCK)
                strPrompt = "\n" + LocalResources.GetString("IDS_LCK_PROMPT");
            else
                strPrompt = "\n" + LocalResources.GetString("IDS_ULK_PROMPT");

            PromptEntityOptions entityOptions = new PromptEntityOptions(strPrompt);
            entityOptions.AllowObjectOnLockedLayer = true;
            entityOptions.AllowNone = true;
            for (; ; )
            {
                try
                {
                    selRes = m_ed.GetEntity(entityOptions);
                }
                catch
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
                    continue;
                }
                if (selRes.Status == PromptStatus.OK)
                {
                    m_ObjId = selRes.ObjectId;
                    Database db = Application.DocumentManager.MdiActiveDocument.Database;
                    TransactionManager tm = db.TransactionManager;

                    using (Transaction acTrans = tm.StartTransaction())
                    {
                        // Opened for read with erased objects allowed; only its layer name is
                        // used.
                        Entity ent = (Entity)tm.GetObject(m_ObjId, OpenMode.ForRead, true);
                        LayerTable acLyrTbl;
                        acLyrTbl = (LayerTable)acTrans.GetObject(db.LayerTableId,
                                                                     OpenMode.ForRead, false) as LayerTable;
                        // The matching layer is found by scanning every record and comparing names
                        // with the entity's Layer string, each record being opened for write.
                        // Example: an entity on an unlocked layer with LAYLCK locks that layer,
                        // queues its id and reports it; if it was already locked, only the
                        // already-locked message is printed and no regen happens.
                        foreach (ObjectId objId in acLyrTbl)
                        {
                            LayerTableRecord layer = (LayerTableRecord)tm.GetObject(objId, OpenMode.ForWrite, false);
                            if (ent.Layer.CompareTo(layer.Name) == 0)
                            {
                                if (m_command == LayerCommand.LAYLCK)
                                {
                                    if (layer.IsLocked)
                                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LCK_ALREADY_LOCKED"), layer.Name);
                                    else
                                    {
                                        m_modifiedLayers.Add(objId);
                                        layer.IsLocked = true;
                                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LCK_RETURN_PROMPT"), layer.Name);
                                    }
                                }
                                else if (m_command == LayerCommand.LAYULK)
                                {
                                    if (!layer.IsLocked)
                                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_ULK_ALREADY_UNLOCKED"), layer.Name);
                                    else
                                    {
                                        m_modifiedLayers.Add(objId);
                                        layer.IsLocked = false;
                                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_ULK_RETURN_PROMPT"), layer.Name);
                                    }
                                }
                            }
                        }
                        // No regen is run when the layer was already in the requested state.
                        if (m_modifiedLayers.Count > 0)
                        {
                            Internal.LayerUtilities.RegenLayers((ObjectId[])m_modifiedLayers.ToArray(typeof(ObjectId)), m_regenPending, m_regenRequired);
                            m_modifiedLayers.Clear();
                        }
                        acTrans.Commit();
                        return true;
                    }
                }
                else if (selRes.Status == PromptStatus.None)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
                    continue;
                }
                break;
            }
            return false;
        }

        /// <summary>
        /// Primary command handler for MCH_SelectEntity.
        /// Checks if the passed version is acad1 or acad2/3, then executes approriate
        /// method to handle input
        /// </summary>
        /// <param name="bDialogVersion">dialog based acad version or command line version (acad1)</param>
        /// <returns>bool if successful</returns>
        public bool MCH_SelectEntity(bool bDialogVersion)
        {
            // The introductory message is written before the source selection is requested.
            m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_MCH_MESSAGE"));
            PromptSelectionOptions selectionOptions = new PromptSelectionOptions();
            // Same filters as the current-layer selection: locked-layer objects, other-space
            // objects and paper space viewports are excluded.
            selectionOptions.RejectObjectsOnLockedLayers = true;
            selectionOptions.RejectObjectsFromNonCurrentSpace = true;
            selectionOptions.RejectPaperspaceViewport = true;
            PromptSelectionResult selRes = null;
            try
            {
                selRes = m_ed.GetSelection(selectionOptions);
            }
            catch
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
            }
            // If the prompt status is OK, objects were selected
            if (selRes.Status == PromptStatus.OK)
            {
                // These source ids are kept for every pass of the destination loop below.
                ObjectId[] objIds = selRes.Value.GetObjectIds();

                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                TransactionManager tm = db.TransactionManager;

                PromptEntityResult pjig = null;
                string strPjigMessage = "\n" + System.String.Format(LocalResources.GetString("IDS_MCH_PROMPT"));
                // The second argument supplies the keywords Type-it and Name that the Keyword
                // branch accepts; the keyword enumerator is then passed to util.hidePrompt
                // together with Type-it.
                PromptEntityOptions options = new PromptEntityOptions(strPjigMessage, "Type-it Name");
                options.AllowNone = true;
                options.AllowObjectOnLockedLayer = true;
                IEnumerator keys = options.Keywords.GetEnumerator();
                util.hidePrompt(keys, "Type-it");
                // A pick on a hidden layer prompts again, any other pick moves the selection and
                // returns true, Enter asks whether to use the current layer, an accepted keyword
                // gets a typed or dialog name, and any other status breaks out and returns false.
                for (; ; )
                {
                    try
                    {
                        pjig = m_ed.GetEntity(options);
                    }
                    catch
                    {
                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
                        // Unlike the lock prompt, an exception here ends the command with false
                        // instead of prompting again.
                        return false;
                    }
                    if (pjig.Status == PromptStatus.OK)
                    {
                        //we have user selecting the entity we want to move to
                        ObjectId destObjIds = pjig.ObjectId;
                        // Set only when the destination is on a hidden layer, which sends control
                        // back to the destination prompt.
                        bool bNoErrorXYZ = false;

                        using (Transaction acTrans = tm.StartTransaction())
                        {
                            try
                            {
                                Entity ent = (Entity)tm.GetObject(destObjIds, OpenMode.ForRead);
                                LayerTableRecord desLayer =
                                    (LayerTableRecord)acTrans.GetObject(ent.LayerId, OpenMode.ForRead);
                                if (desLayer.IsHidden)
                                {
                                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_HIDDEN_SELECTED"));
                                    bNoErrorXYZ = true;
                                }
                                else
                                {
                                    string desLayerName = ent.Layer;
                                    // mchLayer starts a transaction nested in acTrans, so its
                                    // changes become permanent only when acTrans commits.
                                    mchLayer(objIds, desLayerName);
                                }
                            }
                            catch
                            {
                                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                            }

                            // The commit also runs after the catch, since the destination lookup
                            // only reads.
                            acTrans.Commit();
                        }
                        if (bNoErrorXYZ)
                            continue;
                        else
                            return true;
                    }
                    else if (pjig.Status == PromptStatus.None)
                    {
                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_NOTHING_SELECTED"));
                        string strMessage = "\n" + System.String.Format(LocalResources.GetString("IDS_MCH_USE_CURRENT_RES"));
                        // If the response is false the loop repeats the destination prompt instead
                        // of ending.
                        if (util.getUserResponse(strMessage, 1))
                        {
                            // The current layer always exists, so the move goes straight to
                            // mchLayer without a name check.
                            string strDesLayer = ((string)Application.GetSystemVariable("CLAYER")).ToString();
                            mchLayer(objIds, strDesLayer);
                            return true;
                        }
                        else
                            continue;
                    }                    
                    else if (pjig.Status == PromptStatus.Keyword)
                    {    
                            if (pjig.StringResult.CompareTo("Name") == 0 ||
                                pjig.StringResult.CompareTo("Type-it") == 0)
                            {
                                //execute type-it method for command line
                                string sLayName = null;
                                // The command-line path is used when no dialog version is
                                // requested or the command version is 1 or less; otherwise the
                                // first entry of the dialog's collection is the layer name and an
                                // empty collection returns false.
                                if (!bDialogVersion ||   (Internal.Utils.GetCommandVersion() <= 1) )
                                    sLayName = mchCmdLine();
                                else //acad2,3,4... 
                                {
                                    StringCollection strCol = util.mch_delDialog();
                                    if (strCol.Count > 0)
                                        sLayName = strCol[0];
                                    else
                                        return false;
                                }

                                // A null or empty name returns false without moving anything.
                                if (!string.IsNullOrEmpty(sLayName))
                                {
                                    mchLayer(objIds, sLayName);
                                    return true;
                                }
                                else //"" was entered, so return and show source dialog
                                    return false;
                            }
                            else
                                return true;
                    }
                // Reached for statuses other than OK, None and Keyword, such as cancel; the loop
                // ends and the method returns false.
                break;     
                }// End for
            }// End if
            else if (selRes.Status == PromptStatus.Cancel)
            {
                // A cancelled source selection clears the off-layer list before returning false.
                m_arrLayerOffList.Clear();
                return false;
            }
            else return false;
            return false;
        }
        //MCH layer handler method
        private void mchLayer(ObjectId[] ObjIds, string layName)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            TransactionManager tm = db.TransactionManager;
            using (Transaction acTrans = tm.StartTransaction())
            {
                try
                {
                    int nCount = 0;
                    Entity ent;
                    foreach (ObjectId objId in ObjIds)
                    {
                        // Opened for write with erased objects not allowed.
                        ent = (Entity)tm.GetObject(objId, OpenMode.ForWrite);
                        ent.Layer = layName;
                        nCount++;
                    }
                    acTrans.Commit();

                    string CLAYER = ((string)Application.GetSystemVariable("CLAYER")).ToString();
                    string editorStr = "\n";

                    if (nCount == 1)
                        editorStr += System.String.Format(LocalResources.GetString("IDS_MCH_RESULT_ONE"), layName);
                    else
                        editorStr += System.String.Format(LocalResources.GetString("IDS_MCH_RESULT"), nCount, layName);
                    if (layName.CompareTo(CLAYER) == 0)
                        editorStr += " " + LocalResources.GetString("IDS_MCH_RESULT_CURRENT");

                    m_ed.WriteMessage(editorStr);
                }
                catch
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_LAYERTOOLS_ERROR_IN_COMMAND"));
                }
            }
        }

        /// <summary>
        /// Command line method used for acad1 when user selects "Type-it Name".
        /// 
        /// Returns the chosen layer (or "" if an error occurs in the selection process
        /// </summary>
        /// <returns>String of chosen layer (or "" if an error occurs in the selection process</returns>
        private string mchCmdLine()
        {
            // Spaces are allowed so layer names containing spaces can be typed.
            PromptStringOptions options = new PromptStringOptions("\n" + LocalResources.GetString("IDS_MCH_DES_LAYER"));
            options.AllowSpaces = true;
            // This unattached record checks the typed name: assigning an invalid name to Name
            // throws, which prints the invalid-characters message and prompts again. If the name
            // is new and accepted, the same record becomes the new layer.
            LayerTableRecord test = new LayerTableRecord();
            try
            {
                PromptResult res;
                //loop to get a valid layer name or ""
                while(true)
                {
                    res = m_ed.GetString(options);
                    // An empty answer ends the method with "" so the caller moves nothing.
                    if (res.StringResult.CompareTo("") == 0)
                        return "";
                    try
                    {
                        test.Name = res.StringResult;
                        break;
                    }
                    catch (System.Exception)
                    {
                        m_ed.WriteMessage(LocalResources.GetString("IDS_COPYTOLAYER_INVALIDCHARS"));
                    }
                }
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                TransactionManager tm = db.TransactionManager;

                using (Transaction acTrans = tm.StartTransaction())
                {
                    try
                    {
                        LayerTable acLyrTbl;
                        acLyrTbl = (LayerTable)acTrans.GetObject(db.LayerTableId,
                                                                     OpenMode.ForWrite, false) as LayerTable;
                        // An existing layer name is returned as typed, without changes to the
                        // table.
                        if (acLyrTbl.Has(res.StringResult))
                        {
                            acTrans.Commit();
                            return res.StringResult;
                        }
                        else
                        {
                            string strMessage = "\n" + System.String.Format(LocalResources.GetString("IDS_MCH_LAYER_DNEXISTS"));
                            // If this returns false, nothing is added and "" is returned.
                            if (util.getUserResponse(strMessage, 1))
                            {
                                acLyrTbl = (acTrans.GetObject(db.LayerTableId,
                                                                          OpenMode.ForWrite) as LayerTable);
                                acLyrTbl.Add(test);
                                // Registering the new record with the transaction is what makes it
                                // part of the database when the commit runs.
                                acTrans.AddNewlyCreatedDBObject(test, true);
                                acTrans.Commit();
                                return res.StringResult;
                            }
                            else
                                acTrans.Commit();

                            return "";
                        }
                    }
                    catch
                    {
                        return "";
                    }
                }
            }
            catch
            {
                return "";
            }
            finally
            {
                // A null ObjectId means the record was never added to the database, so it is still
                // owned here and must be disposed; once added, the database owns it.
                if (test.ObjectId.IsNull)
                    test.Dispose();
            }
        }
    }
}
