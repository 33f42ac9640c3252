/*
 * Implements an interactive command that either deletes layers or merges them into another layer.
 * The user gathers layers by picking objects, typing names or using a dialog. Each prompt round
 * starts a nested transaction in which doWork erases (LAYDEL) or highlights (LAYMRG) the objects
 * on the newly chosen layers, so the drawing shows the result before anything is committed, and
 * Undo disposes the last round's transaction to roll it back. When selection ends, DoCommand asks
 * for a merge target when merging, moves objects onto it, asks for confirmation and handles
 * viewports. It then commits the stacked transactions innermost first and erases the chosen layer
 * records in a fresh transaction; any cancel or exception aborts every open transaction instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Collections;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.LayerTools
{
    /// <summary>
    /// State lives for one run of DoCommand: the chosen layer names, the entities and block names
    /// found so far, and two parallel stacks that hold one transaction and one list of added layers
    /// per prompt round.
    /// </summary>
    internal class LayerDeleteMergeCommand
    {
        private LayerCommand m_command;
        /// <summary>
        /// Number of viewports on the chosen layers, set by reference through delViewportRef; a
        /// value above zero triggers the viewport warning and a second confirmation.
        /// </summary>
        private int m_vpToBeChanged;
        /// <summary>
        /// Every entity id collected across all rounds, kept free of duplicates by doWork; reopened
        /// after selection ends to move objects onto the merge layer.
        /// </summary>
        private ArrayList m_changeEntIds;
        /// <summary>
        /// Layer ids touched during the final merge, passed to RegenLayers and then cleared.
        /// </summary>
        private ArrayList m_modifiedLayers;
        /// <summary>
        /// Entity ids found by the most recent doWork call only; cleared at the start of each call.
        /// </summary>
        private ArrayList m_lastAffectedEntities;
        /// <summary>
        /// Names of the chosen layers in the order added; addLayer keeps it free of duplicates, and
        /// the final step erases exactly these layer records.
        /// </summary>
        private StringCollection m_layersSelected;
        /// <summary>
        /// Names of block definitions that contain objects on chosen layers, reported as blocks
        /// that will be changed.
        /// </summary>
        private StringCollection m_blkToBeRedefined;
        /// <summary>
        /// Target layer for LAYMRG; stays empty for LAYDEL, which the final merge step checks
        /// before doing anything.
        /// </summary>
        private string m_mergeLayer;
        private LayerToolsUtils m_layerUtil;
        private Editor m_ed;
        /// <summary>
        /// Set when a dialog supplied the layers; it ends the selection loop for LAYDEL, and the
        /// text warning and yes/no confirmation are shown only while it is false.
        /// </summary>
        private bool m_bUsePicker;
        private Database m_db;
        private Autodesk.AutoCAD.DatabaseServices.TransactionManager m_tm;
        /// <summary>
        /// One nested transaction per prompt round, newest on top; popping yields the innermost
        /// first, which is the order in which nested transactions must be ended.
        /// </summary>
        private Stack m_transStack;
        /// <summary>
        /// Parallel to m_transStack: for each round, the layer names that round added, so Undo can
        /// remove them from m_layersSelected.
        /// </summary>
        private Stack m_layerStack;

        /// <summary>
        /// Captures the active document's editor, database and transaction manager once, so every
        /// later prompt and transaction runs against the document that was active when this object
        /// was built.
        /// </summary>
        public LayerDeleteMergeCommand(LayerCommand command)
        {
            this.m_command = command;
            m_ed = Application.DocumentManager.MdiActiveDocument.Editor;
            m_layerUtil = new LayerToolsUtils(command);
            m_bUsePicker = false;
            m_transStack = new Stack();
            m_layerStack = new Stack();
            m_db = Application.DocumentManager.MdiActiveDocument.Database;
            m_tm = m_db.TransactionManager;

            this.m_blkToBeRedefined = new StringCollection();
            this.m_vpToBeChanged = 0;

            this.m_layersSelected = new StringCollection();
            this.m_changeEntIds = new ArrayList();
            this.m_lastAffectedEntities = new ArrayList();
            this.m_modifiedLayers = new ArrayList();

            this.m_mergeLayer = "";
        }

        /// <summary>
        /// Runs the whole command and returns true only when the layers were erased; bDialogVersion
        /// makes the Name keyword open the layer dialog instead of asking for a typed name. Control
        /// passes through three phases: a prompt loop that builds the selection with one
        /// transaction per round, an optional merge-target prompt, and a confirm-and-commit phase.
        /// Every early exit goes through abortCurrentTansactions, so no preview edit survives a
        /// cancel.
        /// </summary>
        public bool DoCommand(bool bDialogVersion)
        {
            // Options reused for every round; objects on locked layers may be picked so addLayer
            // can report them, and AllowNone lets Enter end the selection.
            PromptEntityOptions peo = new PromptEntityOptions("");
            peo.AllowObjectOnLockedLayer = true;
            peo.AllowNone = true;

            // True for the first prompt and again after everything has been undone; those prompts
            // offer only Type-it and Name, without Undo.
            bool bFistTime = true;
            try
            {
                while (true)
                {
                    // Prompt text depends on the command; the two keyword sets differ only by the
                    // Undo entry.
                    if (m_command == LayerCommand.LAYDEL)
                    {
                        if (bFistTime == true)
                        {
                            peo.SetMessageAndKeywords("\n" + LocalResources.GetString("IDS_DEL_FULL_PROMPT1"),
                                                      "Type-it Name");
                            bFistTime = false;
                        }
                        else
                        {
                            peo.SetMessageAndKeywords("\n" + LocalResources.GetString("IDS_DEL_FULL_PROMPT"),
                                                      "Name Type-it Undo");
                        }
                    }
                    else if (m_command == LayerCommand.LAYMRG)
                    {
                        if (bFistTime == true)
                        {
                            peo.SetMessageAndKeywords("\n" + LocalResources.GetString("IDS_MRG_FULL_PROMPT1"),
                                                      "Type-it Name");
                            bFistTime = false;
                        }
                        else
                        {
                            peo.SetMessageAndKeywords("\n" + LocalResources.GetString("IDS_MRG_FULL_PROMPT"),
                                                      "Name Type-it Undo");
                        }
                    }

                    // The keyword list and the Type-it keyword are handed to hidePrompt; the
                    // switch below treats Type-it exactly like Name.
                    IEnumerator iter = peo.Keywords.GetEnumerator();
                    m_layerUtil.hidePrompt(iter, "Type-it");

                    // Reset every round, so only a dialog choice made in this round can end the
                    // loop below.
                    m_bUsePicker = false;

                    PromptEntityResult per = m_ed.GetEntity(peo);

                    // Started after the prompt returns and nested inside any earlier round's
                    // transaction, so Undo can discard this round's erasures or highlights on
                    // their own.
                    Transaction activeTrans = m_tm.StartTransaction();
                    m_transStack.Push(activeTrans);

                    // Holds the layer names this round adds; it is pushed together with the
                    // transaction so both stacks always have the same depth.
                    StringCollection modLayers = new StringCollection();
                    m_layerStack.Push(modLayers);

                    if (per.Status == PromptStatus.Keyword)
                    {
                        switch (per.StringResult)
                        {
                            case "Name":
                            case "Type-it":
                                {
                                    bool bLayerAdded = false;
                                    StringCollection layers = null;

                                    if (!bDialogVersion)
                                    {
                                        String layer = "";
                                        // Typed-name path: Cancel ends the command, while None (an
                                        // empty entry) and a rejected layer both discard this
                                        // round's transaction and both stack entries, then prompt
                                        // again.
                                        PromptStatus psR = GetLayer_cl(ref layer);
                                        if (psR == PromptStatus.Cancel)
                                        {
                                            abortCurrentTansactions();
                                            return false;
                                        }
                                        else if (psR == PromptStatus.None)
                                        {
                                            activeTrans.Dispose();
                                            m_transStack.Pop();
                                            m_layerStack.Pop();
                                            continue;
                                        }
                                        if (!addLayer(layer, true, activeTrans))
                                        {
                                            activeTrans.Dispose();
                                            m_transStack.Pop();
                                            m_layerStack.Pop();
                                            continue;
                                        }

                                        layers = new StringCollection();
                                        layers.Add(layer);
                                        bLayerAdded = true;
                                    }
                                    else
                                    {
                                        // The dialog appears only if at least one layer could be
                                        // chosen; otherwise a message box explains why and the
                                        // command ends.
                                        if (anyValidLayersToList() == true)
                                        {
                                            layers = m_layerUtil.mch_delDialog(activeTrans);
                                            // addLayer runs with its echo turned off, so the
                                            // selection is shown once after all dialog layers are
                                            // processed; the round counts as useful if any one
                                            // layer was new.
                                            foreach (String lN in layers)
                                            {
                                                if (addLayer(lN, false, activeTrans))
                                                {
                                                    bLayerAdded = true;
                                                }
                                            }

                                            displaySelectedLayersPrompt();
                                            // For LAYDEL a dialog selection ends the loop and
                                            // skips the later text confirmation; for LAYMRG the
                                            // loop continues.
                                            if (m_command == LayerCommand.LAYDEL)
                                            {
                                                m_bUsePicker = true;

                                            }
                                        }
                                        else
                                        {
                                            System.Windows.Forms.MessageBox.Show(LocalResources.GetString("IDS_DEL_NO_LAYERS_FOUND"), LocalResources.GetString("IDS_DEL_NO_LAYERS_TITLE"));
                                            abortCurrentTansactions();
                                            return false;
                                        }
                                    }

                                    // Nothing new was added, for example every dialog layer was
                                    // locked or already chosen, so the round is rolled back and
                                    // the prompt repeats.
                                    if ((!bLayerAdded) || (layers == null))
                                    {
                                        activeTrans.Dispose();
                                        m_transStack.Pop();
                                        m_layerStack.Pop();

                                        continue;
                                    }
                                    //keep track of the layers selected during the current transaction
                                    foreach (String lName in layers)
                                    {
                                        modLayers.Add(lName);
                                    }

                                    // doWork erases or highlights the objects inside activeTrans,
                                    // and the flush is skipped when it fails; either break leaves
                                    // only the switch, not the loop.
                                    if (!doWork(layers, activeTrans)) break;
                                    m_tm.QueueForGraphicsFlush();
                                    break;
                                }
                            case "Undo":
                                {
                                    // Undo needs two transactions: the one just started for this
                                    // prompt and the one from the previous round. Disposing them
                                    // without a commit rolls back the previous round's preview.
                                    // Example: after rounds A and B the stack holds A, B and the
                                    // new C; Undo pops C and B, leaving A.
                                    if (m_transStack.Count >= 2)
                                    {
                                        for (int i = 0; i < 2; i++)
                                        {
                                            Transaction trans = m_transStack.Pop() as Transaction;
                                            trans.Dispose();
                                        }
                                        m_tm.QueueForGraphicsFlush();

                                        //remove the layers added during the last transacion
                                        m_layerStack.Pop();
                                        // The first pop discarded this prompt's empty list; this
                                        // one returns the previous round's layers, which are then
                                        // removed from the selection.
                                        modLayers = m_layerStack.Pop() as StringCollection;
                                        foreach (String lName in modLayers)
                                        {
                                            m_layersSelected.Remove(lName);
                                        }

                                        displaySelectedLayersPrompt();
                                    }
                                    // When the stack is empty the user is told everything is
                                    // undone, and the next prompt goes back to the first-time
                                    // keywords.
                                    if (m_transStack.Count == 0)
                                    {
                                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_OFF_SETTINGS_ALL_UNDONE"));
                                        bFistTime = true;
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                    else if (per.Status == PromptStatus.OK)
                    {
                        // A picked object whose layer is rejected or already chosen adds nothing,
                        // so the round is rolled back and the prompt repeats.
                        if (!addEntityLayer(per.ObjectId, activeTrans))
                        {
                            activeTrans.Dispose();
                            m_transStack.Pop();
                            m_layerStack.Pop();

                            continue;
                        }
                        StringCollection layers = new StringCollection();
                        // addEntityLayer returns true only after appending, so the last entry of
                        // m_layersSelected is the layer just picked.
                        layers.Add(m_layersSelected[m_layersSelected.Count - 1]);

                        //keep track of the layers selected during the current transaction
                        modLayers.Add(m_layersSelected[m_layersSelected.Count - 1]);

                        doWork(layers, activeTrans);
                        m_tm.QueueForGraphicsFlush();
                    }
                    else if (per.Status == PromptStatus.Cancel)
                    {
                        abortCurrentTansactions();
                        return false;
                    }
                    else if (per.Status == PromptStatus.None)
                    {
                        // Enter ends the selection when at least one round is open; the empty
                        // transaction started for this prompt stays on the stack and becomes the
                        // top one. Enter before any round ends the command.
                        if (m_transStack.Count > 0) break;
                        abortCurrentTansactions();
                        return false;
                    }
                    else
                    {
                        abortCurrentTansactions();
                        return false;
                    }

                    // Only a LAYDEL dialog choice sets this, which ends the selection without
                    // waiting for Enter.
                    if (m_bUsePicker == true)
                    {
                        break;
                    }
                }

                // Guard: the selection must leave at least one round open for the commit phase.
                if (m_transStack.Count <= 0)
                {
                    abortCurrentTansactions();
                    return false;
                }
                // For LAYMRG the target layer is asked for again until it is not one of the chosen
                // layers; any result other than OK, including Enter, aborts the whole command.
                if ((m_command == LayerCommand.LAYMRG) && (m_layersSelected.Count > 0))
                {
                    bool bLayerFound = false; ;
                    while (bLayerFound == false)
                    {
                        PromptStatus ps = GetLayer(ref m_mergeLayer, bDialogVersion);
                        if (ps != PromptStatus.OK)
                        {
                            abortCurrentTansactions();
                            return false;
                        }
                        if (m_layersSelected.Contains(m_mergeLayer))
                        {
                            m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_MRG_CANOT_ITSELF") +
                                              "\n", m_mergeLayer);
                        }
                        else
                        {
                            bLayerFound = true;
                        }
                    }
                }
                else if (m_layersSelected.Count == 0)
                {
                    // With no layer chosen there is nothing to erase, so the command ends.
                    abortCurrentTansactions();
                    return false;
                }

                // The newest transaction on the stack carries the merge edits and viewport changes
                // below, and it is the first one committed.
                Transaction t1 = m_transStack.Peek() as Transaction;

                // Runs only when merging with a target set. Entities collected in every round are
                // reopened here and unhighlighted, then moved to the merge layer if they are still
                // on a chosen layer.
                if (m_command == LayerCommand.LAYMRG && m_layersSelected.Count != 0 && m_mergeLayer.CompareTo("") != 0)
                {
                    //update the layer of the entities still on the chosen layers
                    foreach (ObjectId layerId in m_changeEntIds)
                    {
                        Entity tEnt = t1.GetObject(layerId, OpenMode.ForWrite) as Entity;

                        tEnt.Unhighlight();
                        // Entities no longer on a chosen layer, such as those from an undone
                        // round, are only unhighlighted.
                        if (!m_layersSelected.Contains(tEnt.Layer)) continue;
                        tEnt.Layer = m_mergeLayer;

                        if (!m_modifiedLayers.Contains(tEnt.LayerId))
                        {
                            m_modifiedLayers.Add(tEnt.LayerId);
                        }
                    }
                    // After the assignment each moved entity's LayerId is the merge layer's id, so
                    // the list passed for regeneration holds that single id, or nothing if no
                    // entity moved.
                    LayerUtilities.RegenLayers((ObjectId[])m_modifiedLayers.ToArray(typeof(ObjectId)),
                                                LayerUtilities.RegenPending, 1);

                    m_modifiedLayers.Clear();

                    //Modify the block reference entities, by accessing its block tablerecord.
                    ArrayList bTable = m_layerUtil.getBlockDefs(t1);
                    // Every block reference of every definition from getBlockDefs is opened for
                    // write, erased ones included. Assigning its own layer back records a
                    // modification without changing the reference.
                    foreach (BlockTableRecord bDef in bTable)
                    {
                        foreach (ObjectId blkRefId in bDef.GetBlockReferenceIds(true, false))
                        {
                            Entity tEnt = t1.GetObject(blkRefId, OpenMode.ForWrite, true) as Entity;
                            tEnt.LayerId = tEnt.LayerId;
                        }
                    }
                }

                // Skipped when a dialog chose the layers. Otherwise the user sees a warning and
                // the block and layer counts, then must confirm; declining aborts all rounds.
                if (m_bUsePicker == false)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_WARNING"));

                    bool bGraphScreenActive = false;
                    // The text screen is shown while the block message is up, and the graphics
                    // screen comes back after the answer, on both the confirm path and the abort
                    // path.
                    if (m_blkToBeRedefined.Count > 0)
                    {
                        Autodesk.AutoCAD.Internal.Utils.TextScr();
                        bGraphScreenActive = true;
                        if (m_command == LayerCommand.LAYDEL)
                        {
                            m_ed.WriteMessage("\n\n" + LocalResources.GetString("IDS_DEL_DELETE_BLOCK_SINGLE"),
                                              m_blkToBeRedefined.Count);
                        }
                        else
                        {
                            m_ed.WriteMessage("\n\n" + LocalResources.GetString("IDS_MRG_DELETE_BLOCK_SINGLE"),
                                              m_blkToBeRedefined.Count, m_mergeLayer);
                        }
                    }
                    // Summary wording: a single layer is named; several are listed one per line
                    // for LAYDEL and only counted for LAYMRG.
                    if (m_layersSelected.Count == 1)
                    {
                        if (m_command == LayerCommand.LAYDEL)
                        {
                            m_ed.WriteMessage("\n\n" + LocalResources.GetString("IDS_DEL_DELETING_MESSAGE1"),
                                               m_layersSelected[0]);
                        }
                        else
                        {
                            m_ed.WriteMessage("\n\n" + LocalResources.GetString("IDS_MRG_DELETING_MESSAGE1"),
                                               m_layersSelected[0], m_mergeLayer);
                        }
                    }
                    else
                    {
                        if (m_command == LayerCommand.LAYDEL)
                        {
                            m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_DELETING_MESSAGE2"));
                            foreach (String name in m_layersSelected)
                            {
                                m_ed.WriteMessage("\n" + name);
                            }
                        }
                        else
                        {
                            m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_MRG_DELETING_MESSAGE2"),
                                    m_layersSelected.Count, m_mergeLayer);
                        }
                    }
                    // getUserResponse decides the confirmation, and a negative answer rolls back
                    // every round.
                    if (!m_layerUtil.getUserResponse("\n" + LocalResources.GetString("IDS_DEL_USER_CONF"), 0))
                    {
                        abortCurrentTansactions();
                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_OPERATION_ABORTED"));
                        if (bGraphScreenActive == true)
                        {
                            Autodesk.AutoCAD.Internal.Utils.GraphScr();
                        }
                        return false;
                    }
                    if (bGraphScreenActive == true)
                    {
                        Autodesk.AutoCAD.Internal.Utils.GraphScr();
                    }
                }

                //Viewport changes
                ArrayList vpIdsChanged = delViewportRef(m_layersSelected, ref m_vpToBeChanged);
                // delViewportRef sets m_vpToBeChanged through its ref argument and returns the
                // viewports on chosen layers. LAYDEL erases them in the newest transaction and
                // LAYMRG only highlights them; either way a second confirmation follows.
                if (m_vpToBeChanged > 0)
                {
                    foreach (ObjectId id in vpIdsChanged)
                    {
                        // Viewports that are already erased are skipped before they are opened.
                        if (!id.IsErased)
                        {
                            Viewport vpt = (Viewport)t1.GetObject(id, OpenMode.ForWrite, true) as Viewport;
                            LayerTableRecord layer =
                                t1.GetObject(vpt.LayerId, OpenMode.ForRead, false) as LayerTableRecord;

                            if (m_layersSelected.Contains(layer.Name))
                            {
                                if (m_command == LayerCommand.LAYDEL)
                                {
                                    vpt.Erase();
                                    vpt.RecordGraphicsModified(true);
                                }
                                else if (m_command == LayerCommand.LAYMRG)
                                {
                                    vpt.Highlight();
                                }
                            }
                        }
                    }

                    if (m_command == LayerCommand.LAYDEL)
                    {
                        m_ed.WriteMessage("\n\n" + LocalResources.GetString("IDS_DEL_WARNING_LAYOUT"),
                                          m_vpToBeChanged);
                    }
                    else
                    {
                        m_ed.WriteMessage("\n\n" + LocalResources.GetString("IDS_MRG_WARNING_LAYOUT"),
                                          m_vpToBeChanged);
                    }
                    if (m_command == LayerCommand.LAYDEL)
                    {
                        m_ed.WriteMessage("\n\n" + LocalResources.GetString("IDS_DEL_DELETE_LAYOUT"),
                                          m_vpToBeChanged);
                    }
                    if (!m_layerUtil.getUserResponse("\n" + LocalResources.GetString("IDS_DEL_USER_CONF"), 0))
                    {
                        abortCurrentTansactions();
                        m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_OPERATION_ABORTED"));
                        return false;
                    }
                }

                // Commits from the top of the stack down, innermost transaction first, which makes
                // every round's preview edits permanent; after this the command can no longer roll
                // anything back.
                while (m_transStack.Count > 0)
                {
                    Transaction trans = (Transaction)m_transStack.Pop();
                    trans.Commit();
                    trans.Dispose();
                }

                //Clean up layers
                using (Transaction trans = m_db.TransactionManager.StartTransaction())
                {
                    // A fresh transaction, started only after all round transactions are
                    // committed, erases the layer records by name; erased table entries are
                    // skipped before they are opened.
                    LayerTable layerTbl = (LayerTable)trans.GetObject(m_db.LayerTableId, OpenMode.ForRead, false);

                    foreach (ObjectId id in layerTbl)
                    {
                        if (!id.IsErased)
                        {
                            LayerTableRecord ltr = (LayerTableRecord)trans.GetObject(id, OpenMode.ForRead, false);
                            if (m_layersSelected.Contains(ltr.Name))
                            {
                                ltr.UpgradeOpen();
                                ltr.Erase(true);
                            }
                        }
                    }

                    trans.Commit();
                }

                // Reports one message per changed block and one per erased layer, then a total.
                foreach (String name in m_blkToBeRedefined)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_BLOCK_DEREF"), name);
                }

                foreach (String name in m_layersSelected)
                {
                    m_ed.WriteMessage("\n\n" + LocalResources.GetString("IDS_DEL_DELETING"), name);
                }

                // Singular or plural wording for the final count.
                if (m_layersSelected.Count == 1)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_DELETED_ONE"),
                                      m_layersSelected.Count);
                }
                else
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_DELETED"),
                                      m_layersSelected.Count);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception during prompts or edits rolls back every open round and prints the
                // exception message.
                abortCurrentTansactions();
                m_ed.WriteMessage("\n" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles one round's layers. It collects the matching entities and block names, merges
        /// them into the running lists without duplicates, then erases or highlights the matches
        /// inside activeTrans. It returns false without touching the drawing when no entity lies on
        /// those layers, although the ids are still merged first.
        /// </summary>
        private bool doWork(StringCollection layers, Transaction activeTrans)
        {
            StringCollection blockNames = new StringCollection();
            m_lastAffectedEntities.Clear();
            bool bRes = getEntitiesOnLayers(layers, ref blockNames, ref m_lastAffectedEntities);

            foreach (String name in blockNames)
            {
                if (!m_blkToBeRedefined.Contains(name))
                {
                    m_blkToBeRedefined.Add(name);
                }
            }

            foreach (ObjectId id in m_lastAffectedEntities)
            {
                if (!m_changeEntIds.Contains(id))
                {
                    m_changeEntIds.Add(id);
                }
            }
            // getEntitiesOnLayers always returns true, so in practice only an empty result makes
            // this return false.
            if ((!bRes) || (m_lastAffectedEntities.Count == 0)) return false;

            delOrHighlightEnt(m_lastAffectedEntities, layers, activeTrans);

            // References of blocks whose definitions contain matching objects are marked as
            // graphics-modified so they redraw with the edited contents;
            // GetBlockReferenceIds(false, true) includes nested references as well as direct ones.
            ArrayList bTable = m_layerUtil.getBlockDefs(activeTrans);

            foreach (BlockTableRecord bDef in bTable)
            {
                if (blockNames.Contains(bDef.Name))
                {
                    foreach (ObjectId blkRefId in bDef.GetBlockReferenceIds(false, true))
                    {
                        // The last two arguments open the reference even if it is erased or on a
                        // locked layer.
                        Entity tEnt = activeTrans.GetObject(blkRefId, OpenMode.ForWrite, true, true) as Entity;
                        tEnt.RecordGraphicsModified(true);
                    }
                }
            }
            m_tm.QueueForGraphicsFlush();
            return true;
        }

        /// <summary>
        /// Shows the layer picker for the merge target in single-selection mode with layer creation
        /// turned off. It returns the chosen name, or an empty string when the dialog is not
        /// confirmed. The current selection is handed to the picker through MergeLayersNames, and
        /// the picker's short transaction ends when the method returns.
        /// </summary>
        private String GetLayer_dlg()
        {
            String layerName = "";
            using (Transaction t = m_tm.StartTransaction())
            using (LayerPicker lp = new LayerPicker(t))
            {
                lp.Title = LocalResources.GetString("IDS_MCH_TITLE1");
                lp.Hint = LocalResources.GetString("IDS_MRG_HINT1");
                lp.HelpTopic = "MergeToLayersDialog";
                lp.SelectionMode = System.Windows.Forms.SelectionMode.One;
                lp.AllowLayerCreation = false;

                lp.MergeLayersNames = m_layersSelected;

                DialogResult dr = Application.ShowModalDialog(Application.MainWindow.Handle, lp, true);
                if (dr == DialogResult.OK)
                {
                    return lp.SelectedLayers[0];
                }
                else
                {
                    return layerName;
                }
            }
        }

        /// <summary>
        /// Asks for a typed layer name until it matches an existing layer. '?' lists the layers on
        /// the text screen and asks again, an empty answer returns None, any other non-OK prompt
        /// status is returned as is, and any exception becomes Cancel. On a match the ref argument
        /// receives the stored spelling; for example, typing walls sets it to Walls.
        /// </summary>
        private PromptStatus GetLayer_cl(ref String layers)
        {
            try
            {
                PromptStringOptions strOpts;
                strOpts = new PromptStringOptions("\n" + LocalResources.GetString("IDS_DEL_COMMAND_PROMPT"));
                strOpts.AllowSpaces = true;
                PromptResult strRes;
                while (true)
                {
                    strRes = m_ed.GetString(strOpts);
                    if (strRes.Status != PromptStatus.OK) return strRes.Status;
                    if (strRes.StringResult.CompareTo("?") == 0)
                    {
                        if (!LayerToolsUtils.ListLayersToTextScreen()) return PromptStatus.Cancel;
                        continue;
                    }
                    if (strRes.StringResult.CompareTo("") == 0)
                    {
                        return PromptStatus.None;
                    }

                    using (Transaction trans = m_tm.StartTransaction())
                    {
                        LayerTable layerTbl = (LayerTable)trans.GetObject(m_db.LayerTableId, OpenMode.ForRead);
                        // The comparison ignores case, and names containing '|', the form AutoCAD
                        // gives xref-dependent layers, never match.
                        foreach (ObjectId id in layerTbl)
                        {
                            LayerTableRecord ltr = (LayerTableRecord)trans.GetObject(id, OpenMode.ForRead);
                            if ((String.Compare(strRes.StringResult, ltr.Name, true) == 0) &&
                                ((ltr.Name.IndexOf('|') == -1)))
                            {
                                layers = ltr.Name;
                                return PromptStatus.OK;
                            }
                        }
                    }
                    // No match: print a message and prompt again.
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_INVALID_LAYER_NAME"));
                }
            }
            catch
            {
                return PromptStatus.Cancel;
            }
        }

        /// <summary>
        /// Asks for the merge target, either by picking an object, which gives that object's layer
        /// name, or through the Name and Type-it keywords, which use the typed prompt or the dialog
        /// depending on bDialogVersion. It returns OK only with a non-empty name. Keyword failures
        /// become Error, and other results such as None or Cancel pass through, which DoCommand
        /// treats as an abort. Choosing the dialog also sets m_bUsePicker, so the text confirmation
        /// is skipped later.
        /// </summary>
        private PromptStatus GetLayer(ref String mergeLayer, bool bDialogVersion)
        {
            LayerTableRecord ltrRes = new LayerTableRecord();
            PromptEntityOptions peo = new PromptEntityOptions("");
            peo.AllowObjectOnLockedLayer = true;
            peo.AllowNone = true;
            try
            {
                peo.SetMessageAndKeywords("\n" + LocalResources.GetString("IDS_MRG_2ND_PROMPT"),
                                          "Type-it Name");

                IEnumerator iter = peo.Keywords.GetEnumerator();
                m_layerUtil.hidePrompt(iter, "Type-it");

                PromptEntityResult per = m_ed.GetEntity(peo);

                if (per.Status == PromptStatus.Keyword)
                {
                    if (per.StringResult.CompareTo("Name") == 0 || per.StringResult.CompareTo("Type-it") == 0)
                    {
                        if (!bDialogVersion)
                        {
                            PromptStatus psR = GetLayer_cl(ref mergeLayer);
                            if (psR != PromptStatus.OK)
                                return PromptStatus.Error;
                        }
                        else
                        {
                            mergeLayer = GetLayer_dlg();
                            m_bUsePicker = true;
                        }
                        if (mergeLayer.CompareTo("") != 0)
                        {
                            return PromptStatus.OK;
                        }
                        return PromptStatus.Error;
                    }
                }
                else if (per.Status == PromptStatus.OK)
                {
                    using (Transaction trans = m_tm.StartTransaction())
                    {
                        Entity ent = (Entity)trans.GetObject(per.ObjectId,
                                                         OpenMode.ForRead);
                        LayerTableRecord layerTblRec =
                            (LayerTableRecord)trans.GetObject(ent.LayerId, OpenMode.ForRead);
                        mergeLayer = layerTblRec.Name;
                    }
                }
                return per.Status;
            }
            catch
            {
                return PromptStatus.Error;
            }
            finally
            {
                ltrRes.Dispose();
            }
        }

        /// <summary>
        /// Collects every top-level entity on the given layers with one filtered SelectAll, then
        /// adds objects found inside block definitions and attributes through getEntitiesInBlocks,
        /// appending to both ref lists. It always returns true; an empty or failed selection adds
        /// nothing from the first step.
        /// </summary>
        private bool getEntitiesOnLayers(StringCollection layersSelected, ref StringCollection blkToBeRedefined, ref ArrayList changeEntIds)
        {
            // The filter holds one layer-name entry per layer, wrapped in '<or' and 'or>'
            // operators, so its length is the layer count plus two; for layers A and B it reads
            // <or, A, B, or>.
            TypedValue[] filList = new TypedValue[layersSelected.Count + 2];
            filList[0] = new TypedValue((int)DxfCode.Operator, "<or");
            int j = 1;
            foreach (String layName in layersSelected)
            {
                filList[j] = new TypedValue((int)DxfCode.LayerName, layName);
                j++;
            }
            filList[j] = new TypedValue((int)DxfCode.Operator, "or>");

            SelectionFilter filter = new SelectionFilter(filList);

            PromptSelectionResult selectRes = m_ed.SelectAll(filter);

            if (selectRes.Status == PromptStatus.OK)
            {
                ObjectId[] selectSet;
                selectSet = selectRes.Value.GetObjectIds();

                foreach (ObjectId id in selectSet)
                {
                    changeEntIds.Add(id);
                }
            }
            StringCollection blocks = getEntitiesInBlocks(layersSelected, ref changeEntIds);
            foreach (String name in blocks)
            {
                blkToBeRedefined.Add(name);
            }
            return true;
        }

        /// <summary>
        /// Walks the block definitions from getBlockDefs. Every member entity on a chosen layer is
        /// appended to changeEntIds, and the method returns the distinct names of the definitions
        /// that hold one. It also scans the attributes of each definition's direct references: an
        /// attribute on a chosen layer is added, and its owning reference gets its own layer
        /// assigned back. The transaction is committed, so that modification is kept.
        /// </summary>
        private StringCollection getEntitiesInBlocks(StringCollection layersSelected, ref ArrayList changeEntIds)
        {
            StringCollection retVal = null;
            using (Transaction t = m_tm.StartTransaction())
            {
                ArrayList bTable = m_layerUtil.getBlockDefs(t);
                retVal = new StringCollection();
                if (bTable.Count > 0)
                {
                    foreach (BlockTableRecord record in bTable)
                    {
                        // Entities are opened even when erased, and the layer match uses the layer
                        // record's name.
                        foreach (ObjectId entId in record)
                        {
                            Entity ent = t.GetObject(entId, OpenMode.ForRead, true) as Entity;
                            LayerTableRecord ltr = t.GetObject(ent.LayerId, OpenMode.ForRead, false) as LayerTableRecord;
                            if (layersSelected.Contains(ltr.Name))
                            {
                                changeEntIds.Add(entId);
                                if (!retVal.Contains(record.Name))
                                {
                                    retVal.Add(record.Name);
                                }
                            }
                        }
                        // Only direct references are scanned here; each one is opened for write,
                        // even if erased or on a locked layer, because its layer may be reassigned
                        // below.
                        foreach (ObjectId blkRefId in record.GetBlockReferenceIds(true, false))
                        {
                            Entity tEnt = t.GetObject(blkRefId, OpenMode.ForWrite, true, true) as Entity;
                            BlockReference tBlkRef = tEnt as BlockReference;
                            AttributeCollection attCol = tBlkRef.AttributeCollection;
                            foreach (ObjectId attId in attCol)
                            {
                                if (!attId.IsErased)
                                {
                                    Entity attEnt = t.GetObject(attId, OpenMode.ForRead, true) as Entity;
                                    LayerTableRecord ltr = t.GetObject(attEnt.LayerId, OpenMode.ForRead, false) as LayerTableRecord;
                                    if (layersSelected.Contains(ltr.Name))
                                    {
                                        changeEntIds.Add(attId);
                                        tEnt.LayerId = tEnt.LayerId;
                                    }
                                }
                            }
                        }
                    }
                }
                t.Commit();
            }
            return retVal;
        }

        /// <summary>
        /// Returns the viewports that lie on chosen layers. The helper returns a list whose second
        /// element holds viewport ids, and it sets vpToBeChanged through the ref argument; the ids
        /// are filtered here by layer record name. The returned list is empty rather than null when
        /// nothing matches.
        /// </summary>
        private ArrayList delViewportRef(StringCollection layersSelected, ref int vpToBeChanged)
        {
            ArrayList retVal = null;
            using (Transaction t = m_tm.StartTransaction())
            {
                ArrayList vpList = (ArrayList)m_layerUtil.getBlockDef_ViewportList(t, layersSelected, ref vpToBeChanged)[1];
                int vpCount = 0;
                retVal = new ArrayList();
                if (vpList.Count > 0)
                {
                    foreach (ObjectId id in vpList)
                    {
                        Viewport viewPrt = (Viewport)t.GetObject(id, OpenMode.ForRead, true) as Viewport;
                        ObjectId layId = viewPrt.LayerId;
                        LayerTableRecord viewPrtLayer = t.GetObject(layId, OpenMode.ForRead, false) as LayerTableRecord;

                        if (layersSelected.Contains(viewPrtLayer.Name))
                        {
                            vpCount++;
                            retVal.Add(id);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Applies the preview in transaction t to each id that is not erased and whose current
        /// layer is chosen; ids on other layers are left alone. LAYDEL erases the entity and marks
        /// its graphics modified. LAYMRG assigns the entity's layer back to itself, flushes queued
        /// graphics, fetches the entity again from t and highlights it. For LAYDEL the chosen
        /// layers are then queued for regeneration by id.
        /// </summary>
        private void delOrHighlightEnt(ArrayList changeEntIds, StringCollection layersSelected, Transaction t)
        {
            foreach (ObjectId id in changeEntIds)
            {
                if (!id.IsErased)
                {
                    Entity ent = t.GetObject(id, OpenMode.ForWrite, true) as Entity;
                    LayerTableRecord layer = t.GetObject(ent.LayerId, OpenMode.ForRead, false) as LayerTableRecord;
                    if (layersSelected.Contains(layer.Name))
                    {
                        if (m_command == LayerCommand.LAYDEL)
                        {
                            ent.Erase();
                            ent.RecordGraphicsModified(true);
                        }
                        else if (m_command == LayerCommand.LAYMRG)
                        {
                            ent.LayerId = ent.LayerId;
                            ent = null;
                            m_tm.QueueForGraphicsFlush();
                            ent = t.GetObject(id, OpenMode.ForWrite, true) as Entity;
                            ent.Highlight();
                        }
                    }
                }
            }
            if (m_command == LayerCommand.LAYDEL)
            {
                LayerTable layerTbl = (LayerTable)t.GetObject(m_db.LayerTableId, OpenMode.ForRead);
                // One id per chosen layer, looked up by name in the layer table in selection
                // order.
                ObjectId[] layIds = new ObjectId[layersSelected.Count];
                for (int i = 0; i < layersSelected.Count; i++)
                {
                    layIds[i] = layerTbl[layersSelected[i]];
                }
                Autodesk.AutoCAD.Internal.LayerUtilities.RegenLayers(layIds,
                                                Autodesk.AutoCAD.Internal.LayerUtilities.RegenPending, 1);
            }
        }

        /// <summary>
        /// Aborts every open round transaction, innermost first, then sets both the stack and the
        /// selection list to null; every caller in this file ends the command right after calling
        /// it.
        /// </summary>
        private void abortCurrentTansactions()
        {
            while (m_transStack.Count > 0)
            {
                Transaction trans = (Transaction)m_transStack.Pop();
                trans.Abort(); trans.Dispose();
            }
            m_transStack = null;
            m_layersSelected = null;
        }

        /// <summary>
        /// Resolves a layer name through the layer table indexer and passes the id to the ObjectId
        /// overload; a null name is rejected.
        /// </summary>
        private bool addLayer(string layerName, bool displaySlectedLayersPrompt, Transaction t)
        {
            if (layerName == null) return false;

            bool retVal = false;

            LayerTable layerTable = t.GetObject(m_db.LayerTableId, OpenMode.ForRead) as LayerTable;
            retVal = addLayer(layerTable[layerName], displaySlectedLayersPrompt, t);

            return retVal;
        }

        /// <summary>
        /// Adds the layer of a picked entity; a null id is rejected, and the selection echo is
        /// always requested.
        /// </summary>
        private bool addEntityLayer(ObjectId entId, Transaction t)
        {
            if (entId == ObjectId.Null) return false;

            bool retVal = false;

            Entity ent = (Entity)t.GetObject(entId, OpenMode.ForRead);
            retVal = addLayer(ent.LayerId, true, t);

            return retVal;
        }

        /// <summary>
        /// Accepts a layer into m_layersSelected only if it is not locked, not the current layer
        /// (CLAYER), not '0', not '0-RefEdit0' and not hidden; each rejection prints a message for
        /// the active command. It returns true only when the name is newly appended, so a layer
        /// that is already chosen returns false. The selection echo is shown whenever requested,
        /// whether or not anything was added.
        /// </summary>
        private bool addLayer(ObjectId layerId, bool displaySlectedLayersPrompt, Transaction t)
        {
            if (layerId == ObjectId.Null) return false;
            bool retVal = false;

            LayerTableRecord ltr = (LayerTableRecord)t.GetObject(layerId, OpenMode.ForRead, true);
            bool bIsLocked = ltr.IsLocked;
            String layerName = ltr.Name;

            // The checks run in this order, so a locked current layer reports the locked message.
            if (bIsLocked)
            {
                if (m_command == LayerCommand.LAYDEL)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_LOCKED"), layerName);
                }
                else if (m_command == LayerCommand.LAYMRG)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_MRG_LOCKED"), layerName);
                }
            }
            else if (Application.GetSystemVariable("CLAYER").ToString().CompareTo(layerName) == 0)
            {
                if (m_command == LayerCommand.LAYDEL)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_CANOT_CURRENT"));
                }
                else if (m_command == LayerCommand.LAYMRG)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_MRG_CANOT_CURRENT"));
                }
            }
            else if (layerName.CompareTo("0") == 0)
            {
                if (m_command == LayerCommand.LAYDEL)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_CANOT_0"));
                }
                else if (m_command == LayerCommand.LAYMRG)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_MRG_CANOT_0"));
                }
            }
            else if (layerName.CompareTo("0-RefEdit0") == 0)
            {
                if (m_command == LayerCommand.LAYDEL)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_CANOT_REFEDIT"));
                }
                else if (m_command == LayerCommand.LAYMRG)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_MRG_CANOT_REFEDIT"));
                }
            }
            else if (ltr.IsHidden)
            {
                if (m_command == LayerCommand.LAYDEL)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_CANOT_HIDDEN"));
                }
                else if (m_command == LayerCommand.LAYMRG)
                {
                    m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_MRG_CANOT_HIDDEN"));
                }
            }
            else
            {
                // The empty case and the not-yet-present case both append; a duplicate leaves the
                // list unchanged.
                if (m_layersSelected.Count == 0)
                {
                    m_layersSelected.Add(layerName);
                    retVal = true;
                }
                else
                {
                    if (!m_layersSelected.Contains(layerName))
                    {
                        m_layersSelected.Add(layerName);
                        retVal = true;
                    }
                }
            }
            if (displaySlectedLayersPrompt)
            {
                displaySelectedLayersPrompt();
            }
            return retVal;
        }

        /// <summary>
        /// Echoes the chosen layers in one message: a single name as it is, several joined with
        /// commas, for example A,B,C; nothing is written when the list is empty.
        /// </summary>
        private void displaySelectedLayersPrompt()
        {
            if (m_layersSelected.Count == 0) return;

            if (m_layersSelected.Count == 1)
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_LAYER_SELECTED"),
                                    m_layersSelected[0]);
            }
            else
            {
                String allLayers = "";
                foreach (String layer in m_layersSelected)
                {
                    if (allLayers.CompareTo("") == 0)
                    {
                        allLayers += layer;
                    }
                    else
                    {
                        allLayers = allLayers + "," + layer;
                    }
                }
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_DEL_LAYER_SELECTED"),
                                    allLayers);
            }
        }

        /// <summary>
        /// Reports whether the dialog has anything to offer: it returns true at the first layer
        /// that is not xref-dependent, not '0', not current and not locked. Hidden layers are not
        /// checked here; addLayer rejects them later.
        /// </summary>
        private bool anyValidLayersToList()
        {
            using (Transaction t = m_tm.StartTransaction())
            {
                LayerTable layerTbl = t.GetObject(m_db.LayerTableId, OpenMode.ForRead) as LayerTable;

                foreach (ObjectId id in layerTbl)
                {
                    LayerTableRecord layer = t.GetObject(id, OpenMode.ForRead) as LayerTableRecord;

                    if (layer.Name.IndexOf('|') == -1)
                    {
                        String clayer = Application.GetSystemVariable("CLAYER").ToString();
                        if ((layer.Name.CompareTo("0") != 0) && (layer.Name.CompareTo(clayer) != 0) && (!layer.IsLocked))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
