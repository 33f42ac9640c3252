using System.Windows.Forms;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using DialogResult = System.Windows.Forms.DialogResult;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;

namespace Autodesk.AutoCAD.LayerTools
{
        /// <summary>
        /// CopyToLayer takes the selected objects and copies them to another 
        /// layer within the same drawing.
        /// </summary>
        internal class CopyToLayerCmd
        {
                private Database db;
                private TransactionManager tm;
                private Editor            ed;

            /// <summary>
            /// When bCmdLineVersion is true the target layer is typed at the command line.
            /// Otherwise the user picks an object or uses the layer dialog.
            /// </summary>
            public CopyToLayerCmd(bool bCmdLineVersion)
                {
                        // get the active document's database and editor
                        //
                        db = Application.DocumentManager.MdiActiveDocument.Database;
                        tm = db.TransactionManager;
                        ed = Application.DocumentManager.MdiActiveDocument.Editor;

                        // select the entities
                        //
                        PromptSelectionOptions pso = new PromptSelectionOptions();
                        // Only objects in the current space are kept, because the copies are
                        // cloned into CurrentSpaceId.
                        pso.RejectObjectsFromNonCurrentSpace = true;
                        // Objects on locked layers are rejected from the selection. Locked target
                        // layers are handled later by LayerLockPicker.
                        pso.RejectObjectsOnLockedLayers      = true;
                        pso.RejectPaperspaceViewport         = true;
                        pso.MessageForAdding = LocalResources.GetString("IDS_COPYTOLAYER_PROMPT");
                        PromptSelectionResult psr = ed.GetSelection(pso);

                        // if the user cancels or there is some problem,
                        // get out.
                        //
                        if (psr.Status != PromptStatus.OK)
                        {
                                return;
                        }

                        // get the selection set of entities from the user
                        //
                        SelectionSet               sset      = psr.Value;
                        BlockTableRecord           blkSym    = new BlockTableRecord();
                        ObjectIdCollection         arrIds    = new ObjectIdCollection(sset.GetObjectIds());
                        ObjectIdCollection         arrSrcIds = new ObjectIdCollection();
                        ObjectIdCollection         arrVpIds  = new ObjectIdCollection();
                        string                     szLayer   = null;

                        using (Transaction t = db.TransactionManager.StartTransaction())
                        {
                                // collect the selected entities which are not on hidden layers
                                //
                                foreach (ObjectId id in arrIds)
                                {
                                        Entity ent = t.GetObject(id, OpenMode.ForRead) as Entity;

                                        // Check to see if the object is a BlockElementEntity, if not proceed and 
                                        // and validate if the entity's layer is hidden.
                                        //
                                        if (ent.GetType().Name.CompareTo("BlockElementEntity") != 0)
                                        {
                                                LayerTableRecord layerRec = t.GetObject(ent.LayerId, OpenMode.ForRead) as LayerTableRecord;
                                                // Objects on hidden layers are dropped. If every
                                                // selected object is dropped, the command ends with
                                                // nothing to copy.
                                                if (!layerRec.IsHidden)
                                                {
                                                        arrSrcIds.Add(ent.ObjectId);
                                                }
                                        }
                                }
                                // if there are no valid ids, return
                                //
                                if (arrSrcIds.Count == 0)
                                {
                                        return;
                                }

                                // find out which layer to copy them on -- the graphical method
                                // doesn't remember the last layer the user copied to
                                //
                                if (bCmdLineVersion)
                                {
                                        szLayer = GetLayerFromCmdLine();
                                }
                                else
                                {
                                        szLayer = GetLayerFromDialog();
                                }
                                if (szLayer == null)
                                {
                                        return;
                                }

                                // add the block definition to the database's block table
                                //
                                BlockTable tbl = t.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                                // The definition is added only after a layer is chosen, so
                                // cancelling the layer prompt leaves the block table untouched.
                                tbl.Add(blkSym);
                                tm.AddNewlyCreatedDBObject(blkSym, true);

                                // rename the block definition to an anonymous block
                                //
                                blkSym.Name = "*T";

                                // everytime that dbobject is cloned, new objectids are created, this
                                // is the id mapping the user's objectids to the cloned objectids
                                //
                                IdMapping mapping = new IdMapping();

                                try
                                {
                                        // clone the selected entities and place them in the block definition
                                        //
                                        db.DeepCloneObjects(arrSrcIds, blkSym.ObjectId, mapping, false);

                                        foreach (ObjectId srcID in arrSrcIds)
                                        {
                                                // Sources that were not cloned map to a null Value
                                                // and are skipped here.
                                                IdPair val = mapping[srcID];

                                                ObjectId destID = val.Value;
                                                if (!destID.IsNull)
                                                {
                                                        Entity newEnt = t.GetObject(val.Value, OpenMode.ForWrite) as Entity;

                                                        // set the entity to the layer
                                                        //
                                                        newEnt.Layer = szLayer;
                                                }
                                        }

                                        // This commit keeps the block definition for the second
                                        // transaction to reference. A return before it rolls back
                                        // the block table change.
                                        t.Commit();
                                        
                                        string szCopyToLayer = LocalResources.GetString("IDS_COPYTOLAYER_OBJECTS_COPIED");
                                        // Argument 0 is the count of selected source ids and
                                        // argument 1 is the layer name. The count includes any
                                        // source whose clone came back null.
                                        ed.WriteMessage(string.Format("\n" + szCopyToLayer + "\n", arrSrcIds.Count, szLayer));
                                } // end try
                                finally
                                {
                                        // dispose mapping if not null
                                        //
                                        if (null != mapping)
                                        {
                                                mapping.Dispose(); // free unmanaged objects
                                        }
                                } // end finally
                        } // end using t

                        // add a block reference pointing to the block
                        // definition to the current space
                        //
                        Transaction tB = db.TransactionManager.StartTransaction();
                        using (tB)
                        {
                                // create the new block ref
                                //
                                BlockReference blkRef = new BlockReference(new Point3d(0, 0, 0), blkSym.ObjectId);
                                // The preview is drawn on the target layer so its colour and
                                // linetype match the final copies.
                                blkRef.Layer = szLayer;

                                // add it to the current space
                                //
                                BlockTableRecord cs = tB.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                                cs.AppendEntity(blkRef);
                                tm.AddNewlyCreatedDBObject(blkRef, true);

                                // The space and the reference drop to read before the jig runs.
                                // Update upgrades the reference itself for each sample.
                                cs.DowngradeOpen();
                                blkRef.DowngradeOpen();

                                // bring our new entity to the top of the draw order, so
                                // the user sees the entities which they are dragging.
                                //
                                ObjectIdCollection arrIDsTray = new ObjectIdCollection();
                                arrIDsTray.Add(blkRef.ObjectId);
                                DrawOrderTable dot = tB.GetObject(cs.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
                                // The draw order table must be open for write for MoveToTop.
                                dot.MoveToTop(arrIDsTray);

                                // prompt the user for the base point
                                //
                                PromptPointOptions ppo = new PromptPointOptions(LocalResources.GetString("IDS_COPYTOLAYER_SPECIFYBASEPT"), "Displacement eXit");
                                ppo.Keywords.Default = "eXit";
                                ppo.AllowNone = true;
                                Point3d ptBase                      = new Point3d(0, 0, 0);
                                Point3d ptSecondPt                  = new Point3d(0, 0, 0);
                                bool bExit                          = false;
                                bool bDisplacement                  = false;
                                Matrix3d matUcs                     = ed.CurrentUserCoordinateSystem;

                                PromptPointResult ppr = ed.GetPoint(ppo);

                                switch (ppr.Status)
                                {
                                        case PromptStatus.Keyword:
                                                if (ppr.StringResult.CompareTo("Displacement") == 0)
                                                {
                                                        bDisplacement = true;
                                                }
                                                else
                                                {
                                                        bExit = true;
                                                }
                                                break;
                                        case PromptStatus.OK:
                                                // Picked points are in UCS and are converted to WCS
                                                // so the displacement matrix is in world
                                                // coordinates.
                                                ptBase = ppr.Value.TransformBy(matUcs);
                                                break;
                                        default:
                                                // A cancel or error at the base point prompt ends
                                                // the command without committing tB, so the preview
                                                // reference is rolled back.
                                                return;
                                }

                                if (!bExit)
                                {
                                        EntityDragger dragger;
                                        PromptResult dr;

                                        // make sure that there are not locked layers for the drag
                                        using (LayerLockPicker llp = new LayerLockPicker(db, tB))
                                        {
                                                // create a jig and pass in our block reference we created
                                                //
                                                dragger = new EntityDragger(ptBase, ref blkRef, bDisplacement);

                                                // let the user drag the blkref around
                                                //
                                                dr = ed.Drag(dragger);
                                        } // end using llp

                                        switch (dr.Status)
                                        {
                                                // An empty response uses the first point as the
                                                // displacement from the origin. For example, base
                                                // (4,1,0) with Enter moves the copies by (4,1,0). In
                                                // Displacement mode the base stays at the origin and
                                                // the second point stays at the origin too, so the
                                                // copies end up with no offset.
                                                case PromptStatus.None:
                                                        if (bDisplacement)
                                                        {
                                                                ptBase = Point3d.Origin;
                                                        }
                                                        else
                                                        {
                                                                ptSecondPt = ptBase;
                                                                ptBase     = Point3d.Origin;
                                                        }
                                                        break;
                                                case PromptStatus.OK:
                                                        // LastPoint keeps its start value when the pointer
                                                        // never moved, which gives a zero displacement.
                                                        ptSecondPt = dragger.LastPoint;
                                                        break;
                                                default:
                                                        // A cancel during the drag ends the command without
                                                        // committing tB.
                                                        return;
                                        }
                                } // end if !bExit

                                // delete ourselves, so we don't copy our own block definition
                                //
                                blkRef.UpgradeOpen();
                                blkRef.Erase();

                                // displacement from the base point to the second point
                                //
                                Matrix3d matrix = Matrix3d.Displacement(ptSecondPt - ptBase);

                                //
                                // Clone the entities, give them the correct layer and move them over
                                //
                                IdMapping mapping = new IdMapping();

                                try
                                {
                                        // clone the source entities into the current space
                                        db.DeepCloneObjects(arrSrcIds, db.CurrentSpaceId, mapping, false);

                                        IdMap map = new IdMap();

                                        DBDictionary dictGroup = (DBDictionary)tB.GetObject(db.GroupDictionaryId, OpenMode.ForRead);

                                        // make sure that there are not locked layers while the clones are changed
                                        using (LayerLockPicker llp = new LayerLockPicker(db, tB))
                                        {
                                                // we need to check and see if the cloned entities belong to a group
                                                // if the entity is a member of a group and the entity's group has not
                                                // been cloned yet, create a new group and add the cloned entity to it,
                                                // otherwise add it to the preexisting cloned group.
                                                //
                                                foreach (ObjectId id in arrSrcIds)
                                                {
                                                        IdPair pMapping = mapping[id];

                                                        if (!pMapping.Value.IsNull)
                                                        {
                                                                Entity clonedEntity = tB.GetObject(pMapping.Value, OpenMode.ForWrite) as Entity;

                                                                // set the entity to the correct layer and move it over.
                                                                //
                                                                clonedEntity.Layer = szLayer;
                                                                // The move happens after the layer is set, inside
                                                                // the unlock scope, because both need the entity
                                                                // open for write.
                                                                clonedEntity.TransformBy(matrix);

                                                                // keep track of the cloned viewports
                                                                if (clonedEntity as Viewport != null)
                                                                {
                                                                        arrVpIds.Add(clonedEntity.ObjectId);
                                                                }

                                                                // check the groups dictionary for any members
                                                                // which belong to a group and transfer them
                                                                // over to a cloned group if they belong to one.
                                                                //
                                                                foreach (DBDictionaryEntry entry in dictGroup)
                                                                {
                                                                        Group group = (Group)tB.GetObject(entry.Value, OpenMode.ForRead);
                                                                        // The original is found through the mapping Key,
                                                                        // which is the source id, not the clone id.
                                                                        Entity orgEntity = tB.GetObject(pMapping.Key, OpenMode.ForRead) as Entity;

                                                                        if (group.Has(orgEntity))
                                                                        {
                                                                                // Appending the clone and removing it again in the
                                                                                // same open leaves the source group's member list as
                                                                                // it was. The clone goes only into the new group
                                                                                // built below.
                                                                                group.UpgradeOpen();
                                                                                group.Append(clonedEntity.Id);
                                                                                group.Remove(clonedEntity.Id);
                                                                                group.DowngradeOpen();

                                                                                Group newGroup;
                                                                                // The IdMap keys are source group ids, so every
                                                                                // clone whose source shares a group lands in one new
                                                                                // group. For example, three members of group G
                                                                                // produce a single new anonymous group with three
                                                                                // members, not three groups.
                                                                                if (!map.Contains(group.Id))
                                                                                {
                                                                                        newGroup = new Group("", group.Selectable);
                                                                                        db.AddDBObject(newGroup);
                                                                                        tB.AddNewlyCreatedDBObject(newGroup, true);

                                                                                        dictGroup.UpgradeOpen();
                                                                                        // The "*" key together with SetAnonymous makes the
                                                                                        // new group anonymous, so it never clashes with a
                                                                                        // named group in the dictionary.
                                                                                        dictGroup.SetAt("*", newGroup);
                                                                                        newGroup.SetAnonymous();
                                                                                        dictGroup.DowngradeOpen();

                                                                                        map.Add(group.Id, newGroup.Id);
                                                                                }
                                                                                else
                                                                                {
                                                                                        newGroup = (Group)tB.GetObject(map.Find(group.Id), OpenMode.ForWrite);
                                                                                }

                                                                                newGroup.Append(clonedEntity.Id);

                                                                                // A clone joins the new counterpart of only the
                                                                                // first group found to hold its source. Other groups
                                                                                // holding the same source get no counterpart for it.
                                                                                break;
                                                                        }
                                                                } // end foreach DBDictionaryEntry
                                                        } // end if !pMapping.Value.IsNull
                                                } // end foreach objectid in arrSrcIds
                                        } // end using llp

                                        // The preview definition is erased in this transaction,
                                        // after the reference to it was erased. With no commit the
                                        // erase rolls back together with the clones.
                                        blkSym = tB.GetObject(blkSym.ObjectId, OpenMode.ForWrite) as BlockTableRecord;
                                        blkSym.Erase();

                                        tB.Commit();
                                } // end try
                                finally
                                {
                                        // dispose the mapping
                                        //
                                        if (null != mapping)
                                        {
                                                mapping.Dispose(); // free unmanaged objects
                                        }
                                }
                        } // end using tB
                }

                /// <summary>
                /// Gets the layer to copy to by letting the user select an object on that layer.  Entering
                /// a keyword shows the layer selection dialog instead.
                /// </summary>
                /// <returns></returns>
                private string GetLayerFromDialog()
                {
                        // get the layer from the users first entity picking
                        //
                        PromptEntityOptions opts = new PromptEntityOptions(LocalResources.GetString("IDS_COPYTOLAYER_DESTINATION"), "Name"); // "\nSelect object and press <Enter> for Layer Selection dialog or \n[Name/Type] <Exit>: "
                        // Objects on locked layers may be picked here, because only their layer
                        // name is read.
                        opts.AllowObjectOnLockedLayer = true;
                        opts.Keywords.Default = "Name";
                        // The Type keyword is added but not displayed. Any keyword, including
                        // Name, takes the dialog branch below.
                        opts.Keywords.Add("Type", "Type", "Type", false, true);
                        opts.AllowNone = true;

                        // let the user pick the entity whose layer is used, or enter
                        // a keyword to choose the layer from the dialog
                        //
                        PromptEntityResult entRes = ed.GetEntity(opts);

                        switch (entRes.Status)
                        {
                                case PromptStatus.Keyword:
                                        // let the user choose the layer in the layer selection dialog
                                        //
                                        using (Transaction t = tm.StartTransaction())
                                        using (LayerPicker picker = new LayerPicker(t))
                                        {
                                                picker.Title = LocalResources.GetString("IDS_COPYTOLAYER_TITLE");
                                                picker.Hint = LocalResources.GetString("IDS_COPYTOLAYER_HINT");
                                                picker.HelpTopic = "CopyToLayerDialog";
                                                picker.SelectionMode = System.Windows.Forms.SelectionMode.One;
                                                picker.AllowLayerCreation = true;

                                                DialogResult dlgRes = Application.ShowModalDialog(Application.MainWindow.Handle, picker, true);
                                                // The commit keeps any layer the picker created
                                                // while AllowLayerCreation was on.
                                                t.Commit();

                                                if (dlgRes == DialogResult.OK)
                                                {
                                                        // SelectionMode.One limits the result to a single
                                                        // layer name, which is read at index 0.
                                                        return picker.SelectedLayers[0];
                                                }
                                                return null;
                                        }
                                case PromptStatus.Cancel:
                                case PromptStatus.Error:
                                case PromptStatus.Other:
                                        return null;
                                case PromptStatus.OK:
                                        // get the layer from the entity picked
                                        //
                                        using (Transaction t = tm.StartTransaction())
                                        {
                                                Entity ent = t.GetObject(entRes.ObjectId, OpenMode.ForRead) as Entity;
                                                // No commit is needed because the transaction only
                                                // reads the layer name.
                                                return ent.Layer;
                                        }
                        } // end switch

                        // make sure the code analysis doesn't warn us in case we don't return anything
                        return null;
                }

                /// <summary>
                /// Gets the layer to copy to from the command line, so no dialog is shown
                /// </summary>
                /// <returns></returns>
                private string GetLayerFromCmdLine()
                {
                        string szLayer = null;

                        // keep looping until they hit exit, so they can re-try layer names
                        //
                        while (szLayer == null)
                        {
                                // get the name from the command line
                                //
                                PromptStringOptions pso = new PromptStringOptions(LocalResources.GetString("IDS_COPYTOLAYER_DESTINATION2"));
                                pso.AllowSpaces = true;
                                PromptResult res = ed.GetString(pso);

                                switch (res.Status)
                                {
                                        case PromptStatus.Cancel:
                                                return null;
                                        case PromptStatus.OK:
                                        {
                                                // An empty answer picks layer "0", which every
                                                // drawing has.
                                                if (res.StringResult == "")
                                                {
                                                        return "0";
                                                }
                                                // "=" takes the layer from a picked object. An empty
                                                // pick prompts for the name again.
                                                if (res.StringResult == "=")
                                                {
                                                        PromptEntityOptions entOpts = new PromptEntityOptions(LocalResources.GetString("IDS_COPYTOLAYER_OBJECTONLAYER"));
                                                        entOpts.AllowObjectOnLockedLayer = true;
                                                        entOpts.AllowNone = true;

                                                        PromptEntityResult entRes = ed.GetEntity(entOpts);

                                                        if (entRes.Status == PromptStatus.OK)
                                                        {
                                                                using (Transaction t = tm.StartTransaction())
                                                                {
                                                                        Entity ent = t.GetObject(entRes.ObjectId, OpenMode.ForRead) as Entity;
                                                                        szLayer = ent.Layer;
                                                                }
                                                        }
                                                        else if (entRes.Status == PromptStatus.None)
                                                        {
                                                                szLayer = null;
                                                        }
                                                        else      // Cancel, Error, Keyword or Other
                                                        {
                                                                szLayer = null;

                                                                // Any other pick status ends the whole prompt with
                                                                // no layer.
                                                                return null;   // this will exit the outer while loop and pass the miss-along.
                                                        }
                                                }
                                                else if (res.StringResult == "?")
                                                {
                                                        // "?" only lists the layers. szLayer stays null, so
                                                        // the prompt repeats.
                                                        if (!LayerToolsUtils.ListLayersToTextScreen()) return null;
                                                }
                                                else
                                                {
                                                        // Surrounding spaces are trimmed before the name is
                                                        // looked up or used for a new layer.
                                                        string szLayerName = res.StringResult.Trim();

                                                        // check to see if the layer exists first
                                                        //
                                                        using (Transaction t = tm.StartTransaction())
                                                        {
                                                                LayerTable tableLayers = t.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                                                                // iterate through all of the layers and see if we can
                                                                // find this layer
                                                                //
                                                                foreach (ObjectId idLayer in tableLayers)
                                                                {
                                                                        LayerTableRecord layerRec = t.GetObject(idLayer, OpenMode.ForRead) as LayerTableRecord;

                                                                        // The match ignores case and returns the stored
                                                                        // spelling. For example, typing "walls" finds
                                                                        // "Walls" and returns "Walls".
                                                                        if (string.Compare(layerRec.Name, szLayerName, true) == 0)
                                                                        {
                                                                                szLayer = layerRec.Name;
                                                                                return szLayer;
                                                                        }
                                                                }

                                                                // if this is a new layer, ask if they want to create a new one
                                                                //
                                                                string  szCurLayer    = Application.GetSystemVariable("CLAYER") as string;
                                                                LayerTable        layer        = t.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                                                                LayerTableRecord  curLayer     = t.GetObject(layer[szCurLayer], OpenMode.ForRead) as LayerTableRecord;
                                                                LayerTableRecord  newLayerRec = curLayer.Clone() as LayerTableRecord;

                                                                try
                                                                {
                                                                        // The Name setter throws on names it rejects. The
                                                                        // catch reports the reason and continues the loop
                                                                        // without committing.
                                                                        newLayerRec.Name = szLayerName;
                                                                }
                                                                catch (System.Exception)
                                                                {
                                                                        System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(LayerPicker));

                                                                        // A name made only of spaces trims to empty and gets
                                                                        // its own message.
                                                                        if (szLayerName.Trim().Length == 0)
                                                                        {
                                                                                ed.WriteMessage(rm.GetString("ID_SPACES_ONLY") + "\n");
                                                                        }
                                                                        else
                                                                        {
                                                                                ed.WriteMessage(rm.GetString("ID_INVALID_CHARS") + "\n");
                                                                        }
                                                                        newLayerRec.Dispose();
                                                                        continue;
                                                                }

                                                                string szPrompt = string.Format(LocalResources.GetString("IDS_COPYTOLAYER_CREATE"), szLayerName);
                                                                PromptResult pr = ed.GetKeywords(szPrompt, "Yes", "No");

                                                                // Any answer other than "Yes" leaves szLayer null
                                                                // and asks again. Nothing was committed, so the
                                                                // cloned record is never added.
                                                                if (pr.StringResult.CompareTo("Yes") == 0)
                                                                {
                                                                        tableLayers.UpgradeOpen();
                                                                        tableLayers.Add(newLayerRec);
                                                                        tm.AddNewlyCreatedDBObject(newLayerRec, true);
                                                                        // The commit is needed so the new layer exists
                                                                        // before the copies are assigned to it in later
                                                                        // transactions.
                                                                        t.Commit();
                                                                        szLayer = szLayerName;
                                                                }
                                                                else
                                                                {
                                                                        newLayerRec.Dispose();
                                                                }
                                                        } // end using t
                                                } // end if StringResult
                                                break;
                                        } // end case PromptStatus.OK
                                } // end switch pso
                        } // end while szLayer == null

                        // return the layer the user chose
                        //
                        return szLayer;
                }

                /// <summary>
                /// EntityDragger is our class which will move the block reference to a different layer
                /// </summary>
                private class EntityDragger : EntityJig
                {
                        private BlockReference m_blkRef;
                        private Point3d m_startPt;
                        private Point3d m_lastPt;
                        private bool m_bDoDisplacement;

                        /// <summary>
                        /// m_lastPt starts at the start point, so LastPoint gives zero displacement
                        /// if no sample ever changes it.
                        /// </summary>
                        public EntityDragger(Point3d startPt, ref BlockReference blkRef, bool bDoDisplacement)
                                : base(blkRef)
                        {
                                m_startPt = startPt;
                                m_lastPt = startPt;
                                m_blkRef = blkRef;
                                m_bDoDisplacement = bDoDisplacement;
                        }

                        public Point3d LastPoint
                        {
                                get { return m_lastPt; }
                        }

                        protected override SamplerStatus Sampler(JigPrompts prompts)
                        {
                                JigPromptPointOptions jPPOpts = new JigPromptPointOptions();

                                // accept 3D coordinates and an empty response
                                //
                                jPPOpts.UserInputControls = (UserInputControls.Accept3dCoordinates
                                                                                                                                 | UserInputControls.NullResponseAccepted);

                                // set up the point which we'll use as the base location, which is not adjustable
                                //
                                jPPOpts.BasePoint = m_startPt;
                                // The rubber band is drawn from m_startPt, the base point in WCS.
                                jPPOpts.UseBasePoint = true;

                                // use the rectangular cursor
                                //
                                jPPOpts.Cursor = CursorType.RectangularCursor;
                                if (m_bDoDisplacement)
                                {
                                        jPPOpts.Message = LocalResources.GetString("IDS_COPYTOLAYER_SPECIFYDISPLACEMENT");
                                }
                                else
                                {
                                        jPPOpts.Message = LocalResources.GetString("IDS_COPYTOLAYER_SPECIFYSECONDPT"); // "Specify Second point or &lt;use first point as displacement&gt;: "
                                }

                                // acquire the point from the user
                                //
                                PromptPointResult ppr = prompts.AcquirePoint(jPPOpts);

                                // check and see if the user hit the ENTER key or requesting a point
                                //
                                if (m_lastPt != ppr.Value)
                                {
                                        m_lastPt = ppr.Value;
                                }
                                else if (ppr.Status == PromptStatus.OK)
                                {
                                        return SamplerStatus.NoChange;
                                }

                                // Statuses other than Cancel, such as an empty response, return OK
                                // here. Drag then reports the final status to the caller.
                                if (ppr.Status == PromptStatus.Cancel)
                                {
                                        return SamplerStatus.Cancel;
                                }

                                return SamplerStatus.OK;
                        }

                        protected override bool Update()
                        {
                                // get our displacement vector
                                //
                                Vector3d v = m_lastPt - m_startPt;

                                // move our block reference around
                                //
                                m_blkRef.UpgradeOpen();
                                // The preview block was built from clones at their source
                                // coordinates, so its insertion point works as the displacement
                                // itself. Dragging from (2,3,0) to (7,5,0) puts the reference at
                                // (5,2,0), which shows the copies shifted by that amount.
                                m_blkRef.Position = new Point3d(v.X, v.Y, v.Z);
                                m_blkRef.DowngradeOpen();
                                return true;
                        }
                } // end class EntityDragger

                /// <summary>
                /// This class should be used inside of an using block and will make sure creates a master list of layers which are
                /// locked and unlocks them for the duration of the using block.
                /// </summary>
                private class LayerLockPicker : System.IDisposable
                {
                        private Database m_db;
                        /// <summary>
                        /// The transaction passed in must stay active until Dispose, because
                        /// relocking opens the layers through it.
                        /// </summary>
                        private Transaction m_t;
                        private ObjectIdCollection m_arrLayerIds;

                        public LayerLockPicker(Database db, Transaction t)
                        {
                                m_db = db;
                                m_t = t;
                                m_arrLayerIds = new ObjectIdCollection();

                                // go and unlock the locked layers
                                //
                                LayerTable table = t.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                                foreach (ObjectId id in table)
                                {
                                        // Every layer is opened for write, even ones that are not
                                        // locked, since the state is tested only after opening.
                                        LayerTableRecord layerRec = t.GetObject(id, OpenMode.ForWrite) as LayerTableRecord;

                                        if (layerRec.IsLocked)
                                        {
                                                m_arrLayerIds.Add(id);
                                                layerRec.IsLocked = false;
                                        }
                                }
                        }

                        void System.IDisposable.Dispose()
                        {
                                // go and lock the locked layers again
                                //
                                foreach (ObjectId id in m_arrLayerIds)
                                {
                                        // The relock runs inside the caller's transaction, so it
                                        // is kept only if that transaction commits.
                                        LayerTableRecord layerRec = m_t.GetObject(id, OpenMode.ForWrite) as LayerTableRecord;
                                        layerRec.IsLocked = true;
                                }
                        }
                } // end class LayerLockPicker
                /// <summary>
                /// This class keeps a one-to-one map held in two parallel collections that share
                /// index positions. Lookups are linear.
                /// </summary>
                private class IdMap
                {
                        private ObjectIdCollection keys   = new ObjectIdCollection();
                        private ObjectIdCollection values = new ObjectIdCollection();

                        public IdMap()
                        {
                        }

                        public void Add(ObjectId key, ObjectId val)
                        {
                                // A duplicate key throws, so callers must test Contains before
                                // calling Add.
                                if (keys.Contains(key))
                                {
                                        throw new System.Exception("Map already contains key");
                                }
                                else
                                {
                                        keys.Add(key);
                                        values.Add(val);
                                }
                        }
                        public bool Contains(ObjectId key)
                        {
                                return keys.Contains(key);
                        }
                        public ObjectId Find(ObjectId key)
                        {
                                // For an absent key IndexOf gives -1 and the indexer throws.
                                // Callers call this only after Contains has returned true.
                                return values[keys.IndexOf(key)];
                        }
                } // end class IdMap
        } // endclass CopyToLayerCmd
}
