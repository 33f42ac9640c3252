/*
 * Implements underlay commands: attaching DWF, DGN and PDF files, routing images, point clouds and
 * drawings to other attach helpers, and clipping, adjusting (fade, contrast, monochrome) and
 * opening layer dialogs for placed references. Dialog attach runs from a command through
 * SelectAndDispatch, SelectFileDialog and DispatchAttach to AttachDialog, which shows the attach
 * dialog and passes its sheet parameters to UnderlayAttachWorker; the worker drag-places each
 * reference inside AttachDialog's transaction, which is committed only on success. Selection
 * helpers return ObjectId arrays in which a lone ObjectId.Null means nothing usable was chosen,
 * and callers test for that sentinel. Static fields carry the last scale, rotation, adjust
 * choices, dialog settings and current file type from one call to the next. Dialog filter indices
 * and folders are stored under the current profile's registry branch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using Runtime = Autodesk.AutoCAD.Runtime;
using Interop = Autodesk.AutoCAD.Runtime.Interop;

namespace Autodesk.AutoCAD.Underlay
{
    public sealed partial class Commands
    {
        /// <summary>
        /// Starting scale for the next attach jig; begins at 1 and is replaced by the scale used
        /// for each placed reference.
        /// </summary>
        static Scale3d m_defaultScale = new Scale3d(1);
        /// <summary>
        /// Keyword offered by default at the adjust prompt; replaced by the chosen keyword after
        /// each accepted keyword prompt.
        /// </summary>
        static string defaultAdjust = "FADE";
        /// <summary>
        /// Fade value offered by default, seeded from the reference class default and updated only
        /// after a fade change is committed.
        /// </summary>
        static int defaultFade = UnderlayReference.DefaultFade;
        /// <summary>
        /// Contrast value offered by default, seeded from the reference class default and updated
        /// only after a contrast change is committed.
        /// </summary>
        static int defaultContrast = UnderlayReference.DefaultContrast;
        /// <summary>
        /// YES or NO keyword offered by default at the monochrome prompt; updated only after the
        /// monochrome change is committed.
        /// </summary>
        static string defaultMonochrome = "NO";
        /// <summary>
        /// Starting rotation for the next attach jig; begins at zero and follows the rotation of
        /// the last placed reference.
        /// </summary>
        static double m_defaultRotation = 0.0;

        /// <summary>
        /// Places one underlay reference per dialog parameter in the current space, working in the
        /// caller's innermost transaction and committing nothing itself. Each parameter whose key
        /// is in the definition dictionary can be dragged for insertion, scale and rotation before
        /// it is appended. A cancelled or failed prompt removes that sheet's definition entry and
        /// moves on to the next sheet. A duplicate block name or an unloaded DGN definition returns
        /// false at once; otherwise the result is whether id is non-null, and id was last set to a
        /// definition id or an appended reference id.
        /// </summary>
        static bool UnderlayAttachWorker(UnderlayAttachDlgParameters[] parameters, Type underlayType, Type underlayDefType)
        {
            // The three cursor badge images are converted once per call and reused for every
            // sheet; the scale and rotation drags show them.
            Autodesk.AutoCAD.GraphicsInterface.ImageBGRA32 scaleDlgTooltipImage = Utils.ConvertBitmapToAcGiImageBGRA32Ex((System.Drawing.Bitmap)GlobalResources.GetObject("ScaleCursorImage"));
            Autodesk.AutoCAD.GraphicsInterface.ImageBGRA32 rotateCWDlgTooltipImage = Utils.ConvertBitmapToAcGiImageBGRA32Ex((System.Drawing.Bitmap)GlobalResources.GetObject("RotateCursorImage"));
            Autodesk.AutoCAD.GraphicsInterface.ImageBGRA32 rotateCCWDlgTooltipImage = Utils.ConvertBitmapToAcGiImageBGRA32Ex((System.Drawing.Bitmap)GlobalResources.GetObject("RotateCCWCursorImage"));
            // Every AddSupplementalCursorImage below is paired with a
            // RemoveSupplementalCursorImage right after the drag, so no badge stays up after its
            // prompt.
            CursorBadgeUtilities cursorBadge = new CursorBadgeUtilities();
            // Holds the current sheet's definition id until a reference is appended, then the new
            // reference id; the final value decides the return result.
            ObjectId id = ObjectId.Null;
            // Database and editor of the active document; every sheet of this attach goes into
            // this drawing.
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // Get named object dictionary for the underlay.
            // This is where UnderlayDefinitions are stored.
            using (Transaction trans = db.TransactionManager.TopTransaction)
            {
                // Get the dictionary
                string underlayDictString = UnderlayDefinition.GetDictionaryKey(underlayDefType);
                // Both dictionaries are opened for write because a cancelled sheet removes its
                // definition entry from the underlay dictionary, which sits in the named objects
                // dictionary under the key for the definition type.
                DBDictionary nod = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                DBDictionary underlayDict = (DBDictionary)trans.GetObject(nod.GetAt(underlayDictString), OpenMode.ForWrite);
                // Is this a compound plot sheet insert?
                bool compoundSheet = (parameters.Length > 1);

                // Each parameter is one sheet; a null parameter or a key missing from the
                // dictionary is skipped without a message.
                foreach (UnderlayAttachDlgParameters param in parameters)
                {
                    if (param != null && underlayDict.Contains(param.Key))
                    {
                        // Check to make sure that this block name doesn't already exist.
                        BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                        // A block of the same name stops the whole attach. AttachDialog commits
                        // only when this method returns true, so sheets already appended in this
                        // call are not committed either.
                        if (bt.Has(param.Key))
                        {
                            // The resource text is a format string whose placeholder receives the
                            // sheet key.
                            string errorMessage = String.Format(LocalResources.GetString("IDS_ERR_DUPDGNBLOCK"), param.Key);
                            ed.WriteMessage(errorMessage);
                            return false;
                        }

                        id = underlayDict.GetAt(param.Key);
                        // DGN definitions get extra checks: a missing or unloaded definition
                        // returns false, and reading the item's thumbnail lets errors from the
                        // item surface.
                        if (underlayDefType == typeof(DgnDefinition))
                        {
                            UnderlayDefinition def = (UnderlayDefinition)trans.GetObject(id, OpenMode.ForRead);
                            if (null == def || false == def.Loaded)
                                return false;
                            UnderlayItem item = def.UnderlayItem;
                            try
                            {
                                // The thumbnail value is discarded; the read serves only to raise
                                // any error the item reports.
                                object thumbnail = item.Thumbnail;
                            }
                            catch (Runtime.Exception ex)
                            {
                                // Error status 393 is tolerated and the attach continues; any
                                // other runtime error is rethrown to the caller.
                                if ((int)ex.ErrorStatus != 393)
                                    throw;
                            }
                        }

                        // Current space follows the active layout, so the reference lands in model
                        // or paper space according to what is current.
                        BlockTableRecord cs = (BlockTableRecord)trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                        // Create the underlay reference
                        using (UnderlayReference underlay = (UnderlayReference)Activator.CreateInstance(underlayType))
                        {
                            // The reference points at its definition before the jig is built, so
                            // the entity the jig drags already refers to its sheet.
                            underlay.DefinitionId = id;

                            // The jig starts from the scale and rotation of the last placed
                            // reference and shows the sheet's page number.
                            UnderlayAttachJig attachJig = new UnderlayAttachJig(underlay, m_defaultScale, m_defaultRotation, param.PageNumber);
                            // Page number display is on only when several sheets are attached
                            // together and the reference is a PDF reference.
                            attachJig.PageNumberEnable = compoundSheet && (underlay is PdfReference);
                            // set jig default parameters
                            attachJig.InsertionPoint = UnderlayAttachDlgParameters.InsertionPoint;
                            // Insertion point, scale and rotation are static members of the
                            // parameters class, so all sheets of one attach share the same dialog
                            // values.
                            attachJig.ScaleFactor = UnderlayAttachDlgParameters.ScaleFactor;
                            attachJig.RotationFactor = UnderlayAttachDlgParameters.RotationFactor;

                            // Set underlay's normal (need to rotate, transform based on the current UCS) 
                            Vector3d ucsXDir = Application.DocumentManager.MdiActiveDocument.Database.Ucsxdir;
                            Vector3d ucsYDir = Application.DocumentManager.MdiActiveDocument.Database.Ucsydir;
                            // The normal is the cross product of the drawing's UCS X and Y
                            // directions, perpendicular to the UCS plane; with the world UCS,
                            // (1,0,0) × (0,1,0) gives (0,0,1).
                            Vector3d normal = ucsXDir.CrossProduct(ucsYDir);
                            underlay.Normal = normal;

                            // The dialog point is treated as UCS coordinates and mapped to world
                            // coordinates through the editor's current UCS matrix; it is used as
                            // is when no insertion prompt is requested.
                            Point3d absPos = UnderlayAttachDlgParameters.InsertionPoint;
                            Matrix3d ucs = Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
                            absPos = absPos.TransformBy(ucs);
                            // The insertion drag repeats while the user gives empty input (status
                            // None), printing a message each time, because a point is required.
                            if (UnderlayAttachDlgParameters.PromptInsertion)
                            {
                                PromptResult pr = null;
                                attachJig.PromptType = PromptTypeOptions.InsertionPoint;
                                do
                                {
                                    pr = ed.Drag(attachJig);
                                    if (pr.Status == PromptStatus.None)
                                        ed.WriteMessage("\n" + LocalResources.GetString("ERR_MUSTSPECIFYINSERTION"));
                                }
                                while (pr.Status == PromptStatus.None);
                                // On cancel or error the definition entry is removed from the
                                // dictionary so no unreferenced definition is left behind.
                                // Processing then moves on to the next sheet.
                                if (pr.Status == PromptStatus.Cancel || pr.Status == PromptStatus.Error)
                                {
                                    underlayDict.Remove(param.Key);
                                    continue;
                                }
                                // After a successful drag the jig's point replaces the transformed
                                // dialog point.
                                absPos = attachJig.InsertionPoint;
                            }
                            // Position is set before the scale and rotation prompts, so those
                            // drags preview the reference at its final insertion point.
                            underlay.Position = absPos;

                            // Without a scale prompt the dialog's scale factor is used unchanged.
                            Scale3d absScale = UnderlayAttachDlgParameters.ScaleFactor;
                            if (UnderlayAttachDlgParameters.PromptScale)
                            {
                                attachJig.PromptType = PromptTypeOptions.ScaleFactor;
                                PromptResult pr = null;
                                // The scale drag repeats while the user picks a keyword; each
                                // round recomputes the unit conversion and prints the sheet size
                                // again.
                                do
                                {

                                    // find conversion factor
                                    UnitsValue current = Application.DocumentManager.MdiActiveDocument.Database.Insunits;
                                    UnitsValue sheetUnits = param.SheetUnits;
                                    if (sheetUnits == UnitsValue.Undefined)
                                    {
                                        sheetUnits = current;
                                    }

                                    double conversionFactor;
                                    // use default scale value if any of the above is undefined
                                    if (current == UnitsValue.Undefined)
                                        conversionFactor = 1.0;
                                    else
                                        conversionFactor = UnitsConverter.GetConversionFactor(sheetUnits, current);
                                    // The factor is both the jig's default scale and its unit
                                    // factor, so accepting the default sizes the sheet in drawing
                                    // units.
                                    attachJig.DefaultScale = new Scale3d(conversionFactor);
                                    attachJig.UnitsConversionFactor = conversionFactor;
                                    // Sheet width and height are the extents' max minus min in
                                    // each axis, scaled into drawing units only for the message
                                    // below.
                                    double rawHeight = param.SheetExtents.MaxPoint.Y - param.SheetExtents.MinPoint.Y;
                                    double rawWidth = param.SheetExtents.MaxPoint.X - param.SheetExtents.MinPoint.X;
                                    rawHeight *= conversionFactor;
                                    rawWidth *= conversionFactor;

                                    // Sizes print with four decimals, followed by the INSUNITS
                                    // enum name with any "Units" text removed.
                                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" +
                                        String.Format(LocalResources.GetString("IDS_DIMENSIONS"), rawWidth.ToString("F4"), rawHeight.ToString("F4"), Application.DocumentManager.MdiActiveDocument.Database.Insunits.ToString().Replace("Units", ""))
                                    );

                                    // The badge is added just before and removed just after each
                                    // drag, so a keyword round trip does not stack badges.
                                    cursorBadge.AddSupplementalCursorImage(scaleDlgTooltipImage, 0);
                                    pr = ed.Drag(attachJig);
                                    cursorBadge.RemoveSupplementalCursorImage(scaleDlgTooltipImage);
                                }
                                while (pr.Status == PromptStatus.Keyword);
                                // A Cancel or Error after the keyword loop drops this sheet the
                                // same way the insertion prompt does.
                                if (pr.Status == PromptStatus.Cancel || pr.Status == PromptStatus.Error)
                                {
                                    underlayDict.Remove(param.Key);
                                    continue;
                                }
                                // The jig's scale after a successful drag replaces the dialog
                                // value.
                                absScale = attachJig.ScaleFactor;
                            }
                            underlay.ScaleFactors = absScale;
                            // The scale actually used, prompted or from the dialog, becomes the
                            // starting scale of the next attach.
                            m_defaultScale = absScale;

                            double absRotation = UnderlayAttachDlgParameters.RotationFactor;
                            // Without a rotation prompt the dialog's rotation is used unchanged.
                            if (UnderlayAttachDlgParameters.PromptRotation)
                            {
                                attachJig.PromptType = PromptTypeOptions.RotationFactor;
                                // ANGDIR of 1 picks the clockwise badge and any other value the
                                // counter-clockwise one; the same test picks the image to remove,
                                // so add and remove always match.
                                int NewRotationDirection = Convert.ToInt32(Application.GetSystemVariable("ANGDIR"));
                                cursorBadge.AddSupplementalCursorImage((1 == NewRotationDirection) ? rotateCWDlgTooltipImage : rotateCCWDlgTooltipImage, 0);
                                // Unlike the insertion and scale drags, this drag runs once with
                                // no retry; any status other than Cancel or Error takes the jig's
                                // rotation.
                                PromptResult pr = ed.Drag(attachJig);
                                cursorBadge.RemoveSupplementalCursorImage((1 == NewRotationDirection) ? rotateCWDlgTooltipImage : rotateCCWDlgTooltipImage);
                                if (pr.Status == PromptStatus.Cancel || pr.Status == PromptStatus.Error)
                                {
                                    underlayDict.Remove(param.Key);
                                    continue;
                                }
                                absRotation = attachJig.RotationFactor;
                            }
                            underlay.Rotation = absRotation;
                            // The rotation used becomes the starting rotation of the next attach.
                            m_defaultRotation = absRotation;

                            // Append the new UnderlayReference
                            id = cs.AppendEntity(underlay);
                            // The appended reference is registered with the transaction, and id
                            // now holds the reference's id.
                            trans.AddNewlyCreatedDBObject(underlay, true);
                        }
                    }
                }
            }
            // True when id holds a definition or reference id; it stays null only if no parameter
            // matched the dictionary.
            return !id.IsNull;
        }

        #region Instance Ctor
        /// <summary>
        /// The constructor is private; the commands and helpers in this file are all static.
        /// </summary>
        Commands() { }
        #endregion

        /// <summary>
        /// Picks a clip prompt by reference type, or the generic prompt when checkAll is set
        /// (refType may then be null, as CLIP passes), and returns a one-element array from single
        /// selection. Index 0 is ObjectId.Null when nothing valid was picked.
        /// </summary>
        private static ObjectId[] GetClipSelection(Type refType, bool checkAll)
        {
            string prompt;
            if (checkAll)
            {
                prompt = LocalResources.GetString("IDS_CLIP_ALL_PROMPT");
            }
            else if (refType == m_DgnFileDesc.ReferenceType)
            {
                prompt = LocalResources.GetString("IDS_CLIP_DGN_PROMPT");
            }
            else if (refType == m_PdfFileDesc.ReferenceType)
            {
                prompt = LocalResources.GetString("IDS_CLIP_PDF_PROMPT");
            }
            else
            {
                // Any type that is neither DGN nor PDF gets the DWF prompt; the assert flags any
                // other type.
                DebugUtil.Assert(refType == m_DwfFileDesc.ReferenceType, "Unexpected refType!");
                prompt = LocalResources.GetString("IDS_CLIP_DWF_PROMPT");
            }
            return GetSelection(false, prompt, refType, checkAll);
        }

        /// <summary>
        /// Adjust selection allows several objects of one reference type, filtered by that type's
        /// DXF name; checkAll is always false here.
        /// </summary>
        private static ObjectId[] GetAdjustSelection(Type refType)
        {
            string prompt;
            if (refType == m_DgnFileDesc.ReferenceType)
            {
                prompt = LocalResources.GetString("IDS_SELECT_DGN_PROMPT");
            }
            else if (refType == m_PdfFileDesc.ReferenceType)
            {
                prompt = LocalResources.GetString("IDS_SELECT_PDF_PROMPT");
            }
            else
            {
                // As in GetClipSelection, any type other than DGN or PDF falls through to the DWF
                // prompt.
                DebugUtil.Assert(refType == m_DwfFileDesc.ReferenceType, "Unexpected refType!");
                prompt = LocalResources.GetString("IDS_SELECT_DWF_PROMPT");
            }
            return GetSelection(true, prompt, refType, false);
        }

        /// <summary>
        /// Lets the user pick several DWF, DGN, PDF, raster image or GEOMAPIMAGE entities and
        /// repeats until the picked set is a single object or all of one runtime type. Any non-OK
        /// status, including cancel, returns a one-element array holding ObjectId.Null.
        /// </summary>
        private static ObjectId[] GetAdjustAllSelection()
        {
            string prompt = LocalResources.GetString("IDS_SELECT_ADJUSTALL_PROMPT");

            // The image module load runs before the filter below queries the raster image class
            // for its DXF name.
            AttachUtil.LoadISM();
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            // Objects on locked layers are rejected during selection, matching the single-entity
            // prompts elsewhere that also skip locked layers.
            PromptSelectionOptions opts = new PromptSelectionOptions();
            opts.MessageForAdding = "\n" + prompt;
            opts.SingleOnly = false;
            opts.RejectObjectsOnLockedLayers = true;

            // The filter ORs the DXF entity names of each reference class with the literal
            // GEOMAPIMAGE, so only these entities can be picked.
            SelectionFilter filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, RXObject.GetClass(m_DwfFileDesc.ReferenceType).DxfName ),
                new TypedValue((int)DxfCode.Start, RXObject.GetClass(m_DgnFileDesc.ReferenceType).DxfName ),
                new TypedValue((int)DxfCode.Start, RXObject.GetClass(m_PdfFileDesc.ReferenceType).DxfName ),
                new TypedValue((int)DxfCode.Start, RXObject.GetClass(m_IsmFileDesc.ReferenceType).DxfName ),
                new TypedValue((int)DxfCode.Start, "GEOMAPIMAGE"),
                new TypedValue((int)DxfCode.Operator, "or>")
            });

            PromptSelectionResult result = null;
            // The loop ends only on a non-OK status or a set that passes the type checks; a mixed
            // set prints an error and the prompt repeats.
            while (true)
            {
                result = ed.GetSelection(opts, filter);
                if (result.Status != PromptStatus.OK)
                {
                    ObjectId[] nullIds = { ObjectId.Null };
                    return nullIds;
                }

                ObjectId[] ids = result.Value.GetObjectIds();
                // A set of one passes without a type comparison.
                if (1 == ids.Length)
                    return ids;
                if (CheckForSameTypes(ids, true))
                    return ids;
            }
        }

        /// <summary>
        /// Layer commands act on one reference, so this always uses single selection with checkAll
        /// false.
        /// </summary>
        private static ObjectId[] GetLayersSelection(Type refType)
        {
            string prompt;
            if (refType == m_DgnFileDesc.ReferenceType)
            {
                prompt = "\n" + LocalResources.GetString("IDS_SELECT_DGN_PROMPT");
            }
            else if (refType == m_PdfFileDesc.ReferenceType)
            {
                prompt = LocalResources.GetString("IDS_SELECT_PDF_PROMPT");
            }
            else
            {
                DebugUtil.Assert(refType == m_DwfFileDesc.ReferenceType, "Unexpected refType!");
                prompt = LocalResources.GetString("IDS_SELECT_DWF_PROMPT");
            }
            return GetSelection(false, prompt, refType, false);
        }

        /// <summary>
        /// In single mode it calls GetSingleSelection and wraps its id, possibly Null, in a
        /// one-element array. In multi mode it filters by refType's DXF name and returns every
        /// picked id, or a one-element Null array on any non-OK status.
        /// </summary>
        private static ObjectId[] GetSelection(bool bAllowMultiple, string prompt, Type refType, bool checkAll)
        {
            if (!bAllowMultiple)
            {
                ObjectId single = GetSingleSelection(prompt, refType, checkAll);
                ObjectId[] singletons = new ObjectId[] { single };
                return singletons;
            }

            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionOptions opts = new PromptSelectionOptions();

            if (bAllowMultiple)
                opts.MessageForAdding = "\n" + prompt;

            opts.SingleOnly = false;
            opts.RejectObjectsOnLockedLayers = true;

            // The filter uses the DXF name of refType's runtime class, so refType must be a
            // registered entity class.
            SelectionFilter filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Start, RXObject.GetClass(refType).DxfName)
            });

            PromptSelectionResult result = null;
            result = ed.GetSelection(opts, filter);
            if (result.Status == PromptStatus.OK)
                return result.Value.GetObjectIds();

            ObjectId[] nullIds = { ObjectId.Null };
            return nullIds;
        }

        /// <summary>
        /// Uses only the pickfirst set and never prompts: returns its id when exactly one object is
        /// preselected and it passes the checkAll test, which admits the underlay types, raster
        /// images, block references, viewports and clip entities of non-rectangular viewports. Any
        /// other case returns ObjectId.Null without a message.
        /// </summary>
        private static ObjectId GetSingleSelected()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionResult result = ed.SelectImplied();
            if (result.Status == PromptStatus.OK)
            {
                SelectionSet set = result.Value;
                ObjectId[] ids = set.GetObjectIds();
                if (1 == ids.Length && CheckSelectedTypeIds(ids, typeof(UnderlayReference), false, true))
                    return ids[0];
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Tries the pickfirst set first: more than one object prints an invalid-selection message,
        /// and a single valid object is returned at once. Otherwise it prompts for one entity until
        /// a pick passes CheckSelectedTypeIds, returning ObjectId.Null on cancel or any other
        /// non-OK status.
        /// </summary>
        private static ObjectId GetSingleSelection(string prompt, Type type, bool checkAll)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionResult selresult = ed.SelectImplied();
            if (selresult.Status == PromptStatus.OK)
            {
                SelectionSet sset = selresult.Value;
                ObjectId[] ids = sset.GetObjectIds();
                // A multi-object pickfirst set is not used; after the message the entity prompt
                // below runs.
                if (ids.Length > 1)
                {
                    ed.WriteMessage(LocalResources.GetString("IDS_INVALIDSELECTION") + "\n");
                }
                else if (CheckSelectedTypeIds(ids, type, true, checkAll))
                {
                    return ids[0];
                }
            }
            // Objects on locked layers cannot be picked at this prompt.
            PromptEntityOptions peo = new PromptEntityOptions(prompt);
            peo.AllowObjectOnLockedLayer = false;
            PromptEntityResult per;
            // A wrong pick prints the type message from CheckSelectedTypeIds and the prompt
            // repeats; only a non-OK status leaves the loop without a result.
            do
            {
                per = ed.GetEntity(peo);
                if (per.Status != PromptStatus.OK)
                {
                    return ObjectId.Null;
                }
                ObjectId[] ids = { per.ObjectId };
                if (CheckSelectedTypeIds(ids, type, true, checkAll))
                {
                    return per.ObjectId;
                }
            }
            while (true);
        }

        /// <summary>
        /// With checkAll, each object must be a DWF, DGN, PDF, raster image, block reference or
        /// viewport, or an entity the layout manager reports as the clip boundary of a
        /// non-rectangular viewport. Without checkAll, each object's runtime type must equal type
        /// exactly, so a subclass fails. The first failure optionally prints a message and returns
        /// false; an empty array returns true. The read transaction is disposed without commit.
        /// </summary>
        private static bool CheckSelectedTypeIds(ObjectId[] ids, Type type, bool displayErrorMessage, bool checkAll)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    DBObject obj = trans.GetObject(id, OpenMode.ForRead);
                    if (checkAll == true)
                    {
                        Type What = obj.GetType();
                        // Exact runtime type comparison: only these six reference classes pass
                        // directly.
                        if (What == m_DwfFileDesc.ReferenceType ||
                           What == m_DgnFileDesc.ReferenceType ||
                           What == m_PdfFileDesc.ReferenceType ||
                           What == m_IsmFileDesc.ReferenceType ||
                           What == m_BlkFileDesc.ReferenceType ||
                           What == m_VportFileDesc.ReferenceType)
                            continue;

                        LayoutManager lm = LayoutManager.Current;
                        // Any other entity passes only if it is the clip boundary of a
                        // non-rectangular viewport and that viewport's type is the viewport class.
                        ObjectId vpId = lm.GetNonRectangularViewportIdFromClipId(id);
                        if (vpId != ObjectId.Null)
                        {
                            DBObject dbObj = trans.GetObject(vpId, OpenMode.ForRead);
                            Type ViewportType = dbObj.GetType();
                            if (ViewportType == m_VportFileDesc.ReferenceType)
                                continue;
                            else
                            {
                                if (displayErrorMessage)
                                    ed.WriteMessage(LocalResources.GetString("IDS_INVALIDSELECTION") + "\n");
                                return false;
                            }
                        }

                        // An object that is none of the accepted types and clips no viewport fails
                        // here.
                        if (displayErrorMessage)
                        {
                            ed.WriteMessage(LocalResources.GetString("IDS_INVALIDSELECTION") + "\n");
                        }
                        return false;
                    }

                    if (obj.GetType() != type)
                    {
                        if (displayErrorMessage)
                        {
                            // The message names DGN or DWF when type matches them; any other type,
                            // PDF included, gets the PDF display name.
                            string fileDisplayName = string.Format(
                                LocalResources.GetString("IDS_NOT_UNDERLAY"), type == m_DgnFileDesc.ReferenceType ? m_DgnFileDesc.DisplayName : type == m_DwfFileDesc.ReferenceType ? m_DwfFileDesc.DisplayName : m_PdfFileDesc.DisplayName);

                            ed.WriteMessage("\n" + fileDisplayName + "\n");
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Compares each object's runtime type with the first one's; an empty or one-element array
        /// returns true. The first mismatch optionally prints the adjust-all error and returns
        /// false.
        /// </summary>
        private static bool CheckForSameTypes(ObjectId[] ids, bool displayErrorMessage)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                Type firstType = null;
                bool firstTime = true;
                foreach (ObjectId id in ids)
                {
                    DBObject obj = trans.GetObject(id, OpenMode.ForRead);
                    if (firstTime)
                    {
                        firstType = obj.GetType();
                        firstTime = false;
                    }
                    else
                    {
                        Type nextType = obj.GetType();
                        if (nextType != firstType)
                        {
                            if (displayErrorMessage)
                            {
                                ed.WriteMessage(LocalResources.GetString("IDS_INVALIDADJUSTALLSELECTION") + "\n");
                            }
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Command-line adjust for one reference type: gets a multi-selection of that type and
        /// hands it to the overload below.
        /// </summary>
        private static void AdjustCmdLn(String fileType, Type refType)
        {
            ObjectId[] ids = GetAdjustSelection(refType);
            AdjustCmdLn(ids, fileType, refType);
        }

        /// <summary>
        /// Skips an empty array or the lone Null sentinel. Asks for FADE, CONTRAST or MONOCHROME,
        /// defaulting to the last choice, then prompts for the value and writes it to each selected
        /// object in its own committed transaction. Each id is cast to UnderlayReference, so
        /// callers pass only underlay references. A cancelled fade or contrast prompt returns with
        /// no change and no defaults updated.
        /// </summary>
        private static void AdjustCmdLn(ObjectId[] ids, String fileType, Type refType)
        {
            // For example, {Null} is skipped, while {a} or {a, b} go on to the prompts.
            if (ids.Length > 0 && (ids.Length != 1 || ids[0] != ObjectId.Null))
            {
                // The -1 values mark "not yet entered" for the value loops below.
                int fade = -1;
                int contrast = -1;
                bool monochrome = false;

                Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                PromptKeywordOptions pko = new PromptKeywordOptions("\n" +
                    String.Format(LocalResources.GetString("IDS_DWFADJUSTCMDPROMPT"), fileType), "FADE CONTRAST MONOCHROME");
                // Pressing Enter at the keyword prompt takes the previously chosen keyword.
                pko.Keywords.Default = defaultAdjust;
                PromptResult pr = ed.GetKeywords(pko);
                if (pr.Status == PromptStatus.OK)
                {
                    switch (pr.StringResult)
                    {
                        case "FADE":
                            {
                                PromptIntegerResult icr;
                                // Only a Cancel status returns early; for any other status the
                                // result's value is taken and the loop ends once it is no longer
                                // -1.
                                do
                                {

                                    // The prompt text receives the lower and upper fade limits of
                                    // the reference class, and the same limits bound the accepted
                                    // input.
                                    PromptIntegerOptions pio = new PromptIntegerOptions(string.Format("\n" +
                                                LocalResources.GetString("IDS_ATTENUATIONPROMPT"), UnderlayReference.FadeLowerLimit, UnderlayReference.FadeUpperLimit));

                                    pio.DefaultValue = defaultFade;
                                    pio.AllowNegative = false;
                                    pio.AllowZero = true;
                                    // With UseDefaultValue, Enter accepts the last applied fade.
                                    pio.UseDefaultValue = true;
                                    pio.LowerLimit = UnderlayReference.FadeLowerLimit;
                                    pio.UpperLimit = UnderlayReference.FadeUpperLimit;
                                    icr = ed.GetInteger(pio);
                                    if (icr.Status == PromptStatus.Cancel)
                                        return;
                                    fade = icr.Value;

                                }
                                while (fade == -1);

                                // Every selected reference receives the same fade, and the change
                                // is committed before the default is updated.
                                using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                                {
                                    foreach (ObjectId id in ids)
                                    {
                                        UnderlayReference obj = (UnderlayReference)trans.GetObject(id, OpenMode.ForWrite);
                                        obj.Fade = fade;
                                    }
                                    trans.Commit();
                                }
                                defaultFade = fade;
                            }
                            break;

                        case "CONTRAST":
                            {
                                PromptIntegerResult icr;
                                do
                                {

                                    // The prompt text receives the contrast limits of the
                                    // reference class, which also bound the input.
                                    PromptIntegerOptions pio = new PromptIntegerOptions(string.Format("\n" +
                                                LocalResources.GetString("IDS_CONTRASTPROMPT"), UnderlayReference.ContrastLowerLimit, UnderlayReference.ContrastUpperLimit));

                                    pio.DefaultValue = defaultContrast;
                                    pio.AllowNegative = false;
                                    // With UseDefaultValue, Enter accepts the last applied
                                    // contrast.
                                    pio.UseDefaultValue = true;
                                    pio.AllowZero = true;
                                    pio.LowerLimit = UnderlayReference.ContrastLowerLimit;
                                    pio.UpperLimit = UnderlayReference.ContrastUpperLimit;
                                    icr = ed.GetInteger(pio);
                                    if (icr.Status == PromptStatus.Cancel)
                                        return;
                                    contrast = icr.Value;

                                }
                                while (contrast == -1);

                                // Every selected reference receives the same contrast, committed
                                // before the default is updated.
                                using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                                {
                                    foreach (ObjectId id in ids)
                                    {
                                        UnderlayReference obj = (UnderlayReference)trans.GetObject(id, OpenMode.ForWrite);
                                        obj.Contrast = contrast;
                                    }
                                    trans.Commit();
                                }
                                defaultContrast = contrast;
                            }
                            break;

                        case "MONOCHROME":
                            // The monochrome prompt offers YES and NO, defaulting to the last
                            // committed answer.
                            PromptKeywordOptions pkoMono = new PromptKeywordOptions("\n" +
                                LocalResources.GetString("IDS_MONOCHROMEPROMPT"), "YES NO");
                            pkoMono.Keywords.Default = defaultMonochrome;
                            PromptResult prMono = ed.GetKeywords(pkoMono);
                            // A non-OK status leaves the switch without changing objects, yet the
                            // outer adjust keyword is still recorded as MONOCHROME below.
                            if (prMono.Status != PromptStatus.OK)
                                break;
                            switch (prMono.StringResult)
                            {
                                case "YES":
                                    monochrome = true;
                                    break;
                                case "NO":
                                    monochrome = false;
                                    break;
                                // Any other keyword returns without changing objects or defaults.
                                default:
                                    return;
                            }
                            using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                            {
                                foreach (ObjectId id in ids)
                                {
                                    UnderlayReference obj = (UnderlayReference)trans.GetObject(id, OpenMode.ForWrite);
                                    obj.Monochrome = monochrome;
                                }
                                trans.Commit();
                                // The default answer changes only after the commit succeeds.
                                defaultMonochrome = prMono.StringResult;
                            }
                            break;
                    }
                    // Reached after any accepted keyword unless a value prompt returned early, so
                    // the next adjust offers this keyword first.
                    defaultAdjust = pr.StringResult;
                }
            }
        }

        /// <summary>
        /// Builds the open-dialog filter string once and caches it in _supportedFileFilters: image,
        /// DWF, DGN, PDF, point cloud (only when point-cloud attach is allowed), DWG and all-files
        /// entries joined with "|". SelectFileDialog maps filter indices to file types through
        /// ValidateFileType, so the order of entries matters to that mapping. The point-cloud
        /// decision is made on first use and kept. An exception returns null and leaves the cache
        /// unset, so a later call tries again.
        /// </summary>
        private static string SupportedFileFilters
        {
            get
            {
                try
                {
                    if (_supportedFileFilters == null)
                    {
                        bool AttachAllowed = AttachUtil.IsPCAttachAllowed();
                        if (AttachAllowed)
                        {
                            _supportedFileFilters = ValidateFileType.GetImageFilterString() + "|" +
                                                    LocalResources.GetString("IDS_DWF_FILEOPEN_EXT_FLTR") + "|" +
                                                    LocalResources.GetString("IDS_DGN_FILEOPEN_EXT_FLTR") + "|" +
                                                    LocalResources.GetString("IDS_PDF_FILEOPEN_EXT_FLTR") + "|" +
                                                    LocalResources.GetString("IDS_POINTCLOUD_FILEOPEN_EXT_FLTR") + "|" +
                                                    LocalResources.GetString("IDS_DWG_FILEOPEN_EXT_FLTR") + "|" +
                                                    LocalResources.GetString("IDS_ALL_FILEOPEN_EXT_FLTR");
                        }
                        else
                        {
                            _supportedFileFilters = ValidateFileType.GetImageFilterString() + "|" +
                                                    LocalResources.GetString("IDS_DWF_FILEOPEN_EXT_FLTR") + "|" +
                                                    LocalResources.GetString("IDS_DGN_FILEOPEN_EXT_FLTR") + "|" +
                                                    LocalResources.GetString("IDS_PDF_FILEOPEN_EXT_FLTR") + "|" +
                                                    LocalResources.GetString("IDS_DWG_FILEOPEN_EXT_FLTR") + "|" +
                                                    LocalResources.GetString("IDS_ALL_FILEOPEN_EXT_FLTR");
                        }
                    }
                }
                catch
                {
                    return null;
                }
                return _supportedFileFilters;
            }
        }

        /// <summary>
        /// Builds the current profile's registry path from the product root key, then Profiles,
        /// then the CPROFILE value, e.g. &lt;root&gt;\Profiles\&lt;profile name&gt;.
        /// </summary>
        internal static string GetProfileKey()
        {
            string key = HostApplicationServices.Current.UserRegistryProductRootKey;
            key += "\\Profiles";
            // add the current profile
            key += "\\";
            String profile = (String)Application.GetSystemVariable("CPROFILE");
            key += profile;
            return key;
        }

        /// <summary>
        /// Extends the profile path with the Dialogs subkey and the dialog name, e.g.
        /// &lt;root&gt;\Profiles\&lt;profile name&gt;\Dialogs\&lt;dlgName&gt;.
        /// </summary>
        internal static string GetDialogKey(string dlgName)
        {
            String key = GetProfileKey();
            key += "\\";
            key += DialogKeys.Dialogs;
            key += "\\";
            key += dlgName;
            return key;
        }

        /// <summary>
        /// Names of the dialogs subkey and of the two values stored per dialog: the last filter
        /// index and the last folder.
        /// </summary>
        internal class DialogKeys
        {
            public static String Dialogs = "Dialogs";
            public static String InitialFilterIndex = "InitialFilterIndex";
            public static String InitialDirectory = "InitialDirectory";
        }

        /// <summary>
        /// Writes one value under the dialog's registry key in the current user hive, creating the
        /// key when needed. Returns false for an empty key path, a key that can't be created or any
        /// exception, so a failed save never stops a command.
        /// </summary>
        internal static bool SetDialogData(string dlgName, string property, object newValue)
        {
            try
            {
                string dataKey;
                dataKey = GetDialogKey(dlgName);
                if (String.IsNullOrEmpty(dataKey))
                    return false;

                RegistryKey hkcu;
                RegistryKey dialogKey;
                hkcu = Autodesk.AutoCAD.Runtime.Registry.CurrentUser;
                dialogKey = hkcu.CreateSubKey(dataKey);
                if (dialogKey == null)
                    return false;

                // The key handle is disposed right after the single write.
                using (dialogKey)
                {
                    dialogKey.SetValue(property, newValue);
                }
                return true;
            }
            catch (Exception)
            {
                // should never happen. If it does, we'll not save settings for this
                // session and that's okay
                return false;
            }
        }

        /// <summary>
        /// Reads one value from the dialog's registry key without creating it. Returns null when
        /// the key or value is missing or any exception occurs, so callers must handle null.
        /// </summary>
        internal static object GetDialogData(string dlgName, string property)
        {
            try
            {
                string dataKey;
                dataKey = GetDialogKey(dlgName);
                if (String.IsNullOrEmpty(dataKey))
                    return null;

                RegistryKey hkcu;
                RegistryKey dialogKey;
                hkcu = Autodesk.AutoCAD.Runtime.Registry.CurrentUser;
                // OpenSubKey opens read-only and yields null for a missing key, unlike
                // CreateSubKey in SetDialogData.
                dialogKey = hkcu.OpenSubKey(dataKey);
                if (dialogKey == null)
                    return null;

                using (dialogKey)
                {
                    return dialogKey.GetValue(property);
                }
            }
            catch (Exception)
            {
                // should never happen. If it does, we'll just not set any settings
                // and which is okay.
                return null;
            }
        }

        /// <summary>
        /// Type of file the current attach command works on; set by SelectFileDialog and the Attach
        /// methods, and read when an invalid-file dialog is shown.
        /// </summary>
        internal static ValidateFileType.FileType CurrentCmdFileType
        {
            get { return _currentCmdFileType; }
            set { _currentCmdFileType = value; }
        }

        static ValidateFileType.FileType _currentCmdFileType = ValidateFileType.FileType.ekUnknow;

        /// <summary>
        /// Prompts for files to attach and returns their paths, or null on cancel, an unknown type
        /// or any exception. The all-types dialog with every filter is kept only for ekAll, where
        /// the chosen filter decides the type; otherwise only initialFileType's filter is shown.
        /// The prompt repeats until the first file's extension fits the type. On success
        /// initialFileType is updated through ref and per-dialog folder and filter values are
        /// saved.
        /// </summary>
        public static string[] SelectFileDialog(bool bSupportAllType, ref ValidateFileType.FileType initialFileType)
        {
            string[] fileArray = null;
            string[] initialExts = null;

            try
            {
                if (initialFileType == ValidateFileType.FileType.ekUnknow)
                    return null;

                // For DGN, a stored filter index equal to the all-DGN filter changes the request
                // to ekAllDgn, so the last DGN filter choice is honoured.
                if (initialFileType == ValidateFileType.FileType.ekDgn)
                {
                    object objTypeIndex;
                    objTypeIndex = GetDialogData(ValidateFileType.GetDialogName(initialFileType), DialogKeys.InitialFilterIndex);
                    if (objTypeIndex != null)
                    {
                        int index = (int)objTypeIndex;
                        if (index == ValidateFileType.FilterIndexOfType(ValidateFileType.FileType.ekAllDgn))
                            initialFileType = ValidateFileType.FileType.ekAllDgn;
                    }
                }

                string prompt = null;

                // Any specific type forces bSupportAllType to false, so only ekAll shows the
                // all-types dialog.
                if (initialFileType == ValidateFileType.FileType.ekAll)
                {
                    prompt = LocalResources.GetString("IDS_GETATTACHALLFILECMDLINEPROMPT");
                }
                else
                {
                    prompt = String.Format(LocalResources.GetString("IDS_GETFILECMDLINEPROMPT"), ValidateFileType.GetDisplayNameFromType(initialFileType));
                    bSupportAllType = false;
                }

                PromptOpenFileOptions pfo = new PromptOpenFileOptions("\n" + prompt);
                pfo.DialogCaption = LocalResources.GetString("ID_SELECTFILESDIA_TITLE");

                // The user's Documents folder, with a trailing backslash added, is the fallback
                // starting folder.
                string defaultPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (!String.IsNullOrEmpty(defaultPath))
                {
                    if (!defaultPath.EndsWith("\\"))
                        defaultPath += "\\";
                    pfo.InitialDirectory = defaultPath;
                }
                if (bSupportAllType)
                {
                    // In all-types mode the dialog name and starting filter come from the initial
                    // type, and the filter list is the cached SupportedFileFilters.
                    pfo.DialogName = ValidateFileType.GetDialogName(initialFileType);
                    pfo.Filter = SupportedFileFilters;
                    pfo.FilterIndex = ValidateFileType.FilterIndexOfType(initialFileType);

                    initialExts = new string[] { "*.dwg" };
                }
                else
                {
                    pfo.DialogName = ValidateFileType.GetSingleFileDialogName();
                    // ekAllDgn uses the plain DGN filter in single-type mode.
                    pfo.Filter = ValidateFileType.GetFileExtFilterFromType(initialFileType == ValidateFileType.FileType.ekAllDgn ? ValidateFileType.FileType.ekDgn : initialFileType);

                    if (initialFileType == ValidateFileType.FileType.ekUnknow)
                    {
                        pfo.Filter += "|";
                        pfo.Filter += LocalResources.GetString("IDS_ALL_FILEOPEN_EXT_FLTR");
                    }
                    pfo.FilterIndex = 0;
                    if (initialFileType == ValidateFileType.FileType.ekDwg)
                        initialExts = new string[] { "*.dwg" };

                    // In single-type mode the stored folder for this dialog, or Documents when
                    // none is stored, is written back under InitialDirectory before the dialog
                    // opens; m_BrowserInitDirectory keeps the stored value.
                    m_BrowserInitDirectory = (string)GetDialogData(pfo.DialogName, DialogKeys.InitialDirectory);
                    string useDirectory = !String.IsNullOrEmpty(m_BrowserInitDirectory) ? m_BrowserInitDirectory : defaultPath;
                    if (!String.IsNullOrEmpty(useDirectory))
                        SetDialogData(pfo.DialogName, DialogKeys.InitialDirectory, useDirectory);
                }

                CurrentCmdFileType = initialFileType;
                // The folder stored before the dialog opens is kept so it can be saved back to the
                // old dialog name if the user switches filters.
                string prevDirectory = GetDialogData(pfo.DialogName, DialogKeys.InitialDirectory) as string;
                if (String.IsNullOrEmpty(prevDirectory))
                    prevDirectory = defaultPath;

                bool retryValidation = true;
                // An empty or cancelled result returns null. Otherwise the first file's extension
                // is checked against CurrentCmdFileType, which in all-types mode follows the
                // filter the user picked; a mismatch shows the invalid-file dialog and reopens the
                // prompt. Only the first file is checked.
                do
                {
                    fileArray = AttachUtil.GetOpenFilesResult(pfo, initialExts);

                    if (bSupportAllType == true)
                        CurrentCmdFileType = ValidateFileType.TypeOfFilterIndex(pfo.FilterIndex);

                    if (fileArray == null || fileArray.Length <= 0)
                    {
                        return null;
                    }
                    else
                    {
                        if (ValidateFileType.CheckFileExtType(fileArray[0], CurrentCmdFileType))
                            break;
                        ShowInvalidFileTaskDlg(CurrentCmdFileType);
                    }
                } while (retryValidation);

                // On success the chosen folder becomes m_BrowserInitDirectory.
                if (fileArray != null && fileArray.Length > 0 && !String.IsNullOrEmpty(fileArray[0]))
                {
                    m_BrowserInitDirectory = Path.GetDirectoryName(fileArray[0]);

                    if (bSupportAllType == true)
                    {
                        int initialFilterIndex = ValidateFileType.FilterIndexOfType(initialFileType);
                        // When the final filter maps to a different dialog name (compared
                        // case-insensitively), the old dialog keeps its filter index and earlier
                        // folder, and the new dialog gets the folder just used.
                        if (initialFilterIndex != pfo.FilterIndex)
                        {
                            ValidateFileType.FileType newType = ValidateFileType.TypeOfFilterIndex(pfo.FilterIndex);

                            string oldDialogName = ValidateFileType.GetDialogName(initialFileType);
                            string newDialogName = ValidateFileType.GetDialogName(newType);
                            if (string.Compare(oldDialogName, newDialogName, true) != 0)
                            {
                                SetDialogData(oldDialogName, DialogKeys.InitialFilterIndex, initialFilterIndex);
                                SetDialogData(oldDialogName, DialogKeys.InitialDirectory, prevDirectory);
                                SetDialogData(newDialogName, DialogKeys.InitialDirectory, m_BrowserInitDirectory);
                            }
                        }
                    }

                    // The caller's type now reflects the filter actually used, e.g. ekAll becomes
                    // ekPdf when the PDF filter was picked.
                    initialFileType = CurrentCmdFileType;
                    return fileArray;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Routes chosen files to the attach path for their type; for ekAll the type is taken from
        /// the first file's name. Image, DWF, DGN, PDF and point-cloud paths use only the first
        /// file, while DWG attaches all files after checking each. Returns false for empty input,
        /// any empty path, a type in the default branch, a runtime error (after showing the
        /// not-found or invalid-file dialog) or an Error status from the attach dialog; any other
        /// outcome returns true.
        /// </summary>
        public static bool DispatchAttach(string[] fileArray, ValidateFileType.FileType fileType)
        {
            if (fileArray == null || fileArray.Length <= 0)
                return false;
            for (int i = 0; i < fileArray.Length; i++)
            {
                if (String.IsNullOrEmpty(fileArray[i]))
                    return false;
            }

            PromptAttachResult dlgResult = null;

            string file = fileArray[0];
            try
            {
                if (ValidateFileType.FileType.ekAll == fileType)
                {
                    fileType = ValidateFileType.GetFileTypeFromFileName(fileArray[0]);
                }

                switch (fileType)
                {
                    case ValidateFileType.FileType.ekImage:
                        // An unreadable image raises a runtime exception with the file-access
                        // status, handled by the catch below.
                        if (!AttachUtil.CheckImageFile(file))
                            Interop.ThrowExceptionForErrorStatus((int)ErrorStatus.FileAccessErr);
                        AttachUtil.ImageAttach(file);
                        break;
                    case ValidateFileType.FileType.ekDwf:
                        dlgResult = AttachDialog(file, Autodesk.AutoCAD.DatabaseServices.UnderlayHost.DwfHost, m_DwfFileDesc, ref m_dwfAttachSettings);
                        break;
                    case ValidateFileType.FileType.ekDgn:
                    case ValidateFileType.FileType.ekAllDgn:
                        dlgResult = AttachDialog(file, Autodesk.AutoCAD.DatabaseServices.UnderlayHost.DgnDocHost, m_DgnFileDesc, ref m_dgnAttachSettings);
                        break;
                    case ValidateFileType.FileType.ekPdf:
                        dlgResult = AttachDialog(file, Autodesk.AutoCAD.DatabaseServices.UnderlayHost.PdfHost, m_PdfFileDesc, ref m_pdfAttachSettings);
                        break;
                    case ValidateFileType.FileType.ekAdPointCloud:
                        AttachUtil.PointCloudAttach(file);
                        break;
                    case ValidateFileType.FileType.ekDwg:
                        // Every DWG path must exist and pass the drawing check before any is
                        // attached; file tracks the current path so the not-found dialog names the
                        // right file.
                        for (int i = 0; i < fileArray.Length; i++)
                        {
                            file = fileArray[i];
                            if (!System.IO.File.Exists(fileArray[i]))
                                Interop.ThrowExceptionForErrorStatus((int)ErrorStatus.FileNotFound);

                            if (!AttachUtil.CheckDwgFile(fileArray[i]))
                                Interop.ThrowExceptionForErrorStatus((int)ErrorStatus.FileAccessErr);
                        }
                        AttachUtil.XAttach(fileArray);
                        break;
                    // An unknown type goes to the DGN attach dialog.
                    case ValidateFileType.FileType.ekUnknow:
                        dlgResult = AttachDialog(file, Autodesk.AutoCAD.DatabaseServices.UnderlayHost.DgnDocHost, m_DgnFileDesc, ref m_dgnAttachSettings);
                        break;
                    default:
                        return false;
                }
            }
            catch (Runtime.Exception eRun)
            {
                // A not-found status names the file; any other runtime error shows the
                // invalid-file dialog for the current command type.
                if (eRun.ErrorStatus == ErrorStatus.FileNotFound)
                    ShowFileNotFoundTaskDlg(file);
                else
                    ShowInvalidFileTaskDlg(CurrentCmdFileType);
                return false;
            }
            // Only an Error status from the attach dialog counts as failure, and SelectAndDispatch
            // then reopens the file prompt.
            if (dlgResult != null && dlgResult.Status == PromptStatus.Error)
                return false;
            else
                return true;
        }

        /// <summary>
        /// A missing file shows the not-found dialog; an existing file shows the invalid-file
        /// dialog for the type mapped from the filter index.
        /// </summary>
        public static void InvokeInvalidFileTaskDlg(int indexFileType, string fileName)
        {
            if (!System.IO.File.Exists(fileName))
            {
                ShowFileNotFoundTaskDlg(fileName);
                return;
            }

            ValidateFileType.FileType cmdFileType;
            cmdFileType = ValidateFileType.TypeOfFilterIndex(indexFileType);
            ShowInvalidFileTaskDlg(cmdFileType);
        }

        /// <summary>
        /// Fills the standard not-found task dialog with the feature title and the file name
        /// without its folder, owned by the main window. Any failure while showing it is swallowed.
        /// </summary>
        public static void ShowFileNotFoundTaskDlg(string fileName)
        {
            try
            {
                Dictionary<string, string> replacements = new Dictionary<string, string>();
                replacements.Add("FeatureName", LocalResources.GetString("ID_SELECTFILESDIA_TITLE"));
                replacements.Add("FileName", Path.GetFileName(fileName));
                Autodesk.Windows.TaskDialog dlg = Autodesk.Windows.TaskDialog.CreateFromFile(
                    Autodesk.AutoCAD.Internal.AcadTaskDialogs.Source(),
                    Autodesk.AutoCAD.Internal.AcadTaskDialogs.StandardFileNotFound,
                    replacements);
                dlg.Show(Application.MainWindow.Handle);
            }
            catch (Exception)
            {
                // on failure to show error, we simple abandon the operation
                // without informing the user
            }
        }

        /// <summary>
        /// Shows the invalid-file task dialog titled with the command name for the type followed by
        /// the error text; any failure is swallowed.
        /// </summary>
        public static void ShowInvalidFileTaskDlg(ValidateFileType.FileType cmdFileType)
        {
            try
            {
                Autodesk.Windows.TaskDialog dlg = Autodesk.Windows.TaskDialog.CreateFromFile(
                    Autodesk.AutoCAD.Internal.AcadTaskDialogs.Source(),
                    Autodesk.AutoCAD.Internal.AcadTaskDialogs.AcUnderlayInvalidFile,
                    null);
                dlg.WindowTitle = ValidateFileType.GetCmdNameFromType(cmdFileType) + LocalResources.GetString("IDS_ERR_INVALIDFILE");
                dlg.Show(Application.MainWindow.Handle);
            }
            catch (Exception)
            {
                // if we fail to show the error task dlg, we simply abandon the
                // operation without notifying the user
            }
        }
        /// <summary>
        /// Folder of the last chosen file or of a stored dialog folder; shared across calls and set
        /// only by SelectFileDialog in this file.
        /// </summary>
        public static string m_BrowserInitDirectory = null;

        /// <summary>
        /// Each descriptor pairs a definition type and a reference type with a display name and the
        /// resource key of its file filter; type checks across the class compare runtime types with
        /// ReferenceType.
        /// </summary>
        static UnderlayFileDescriptor m_DwfFileDesc = new UnderlayFileDescriptor(
            typeof(DwfDefinition), typeof(DwfReference), "DWF", "IDS_DWF_FILEOPEN_EXT_FLTR");
        static UnderlayFileDescriptor m_DgnFileDesc = new UnderlayFileDescriptor(
            typeof(DgnDefinition), typeof(DgnReference), "DGN", "IDS_DGN_FILEOPEN_EXT_FLTR");
        static UnderlayFileDescriptor m_PdfFileDesc = new UnderlayFileDescriptor(
            typeof(PdfDefinition), typeof(PdfReference), "PDF", "IDS_PDF_FILEOPEN_EXT_FLTR");
        /// <summary>
        /// The raster image, block reference and viewport descriptors carry empty names and serve
        /// only the type checks in CLIP, ADJUST and selection; the viewport descriptor has no
        /// definition type.
        /// </summary>
        static UnderlayFileDescriptor m_IsmFileDesc = new UnderlayFileDescriptor(
            typeof(RasterImageDef), typeof(RasterImage), "", "");
        static UnderlayFileDescriptor m_BlkFileDesc = new UnderlayFileDescriptor(
            typeof(BlockTableRecord), typeof(BlockReference), "", "");
        static UnderlayFileDescriptor m_VportFileDesc = new UnderlayFileDescriptor(
            null, typeof(Viewport), "", "");

        /// <summary>
        /// Cache for SupportedFileFilters; null means not yet built or last build failed.
        /// </summary>
        static string _supportedFileFilters = null;

        /// <summary>
        /// Per-type attach dialog settings start with the scale-and-insert style and relative
        /// paths; AttachDialog replaces them with the dialog's settings after each successful
        /// attach.
        /// </summary>
        private static UnderlayAttachDlgSettings m_dwfAttachSettings = 
            new UnderlayAttachDlgSettings(
                UnderlayAttachDlgSettings.AttachDlgStyle.ScaleAndInsertCheck, 
                Convert.ToInt32(AttachUnderlayDialog.PathTypes.RelativePath)
            );
        private static UnderlayAttachDlgSettings m_dgnAttachSettings = 
            new UnderlayAttachDlgSettings(
                UnderlayAttachDlgSettings.AttachDlgStyle.ScaleAndInsertCheck, 
                Convert.ToInt32(AttachUnderlayDialog.PathTypes.RelativePath)
            );
        private static UnderlayAttachDlgSettings m_pdfAttachSettings = 
            new UnderlayAttachDlgSettings(
                UnderlayAttachDlgSettings.AttachDlgStyle.ScaleAndInsertCheck, 
                Convert.ToInt32(AttachUnderlayDialog.PathTypes.RelativePath)
            );
        /// <summary>
        /// Reads the file's sheets, shows the modal attach dialog seeded with the stored settings,
        /// and passes its parameters to UnderlayAttachWorker within a new transaction. The
        /// transaction is committed and settings updated only when the worker returns true;
        /// otherwise the work is discarded when it is disposed. Returns an empty result for an
        /// empty file name, a cancelled dialog or a worker failure, and Error when sheets can't be
        /// read, the dialog gives no parameters or error status 180 is raised.
        /// </summary>
        static PromptAttachResult AttachDialog(string file, UnderlayHost host, UnderlayFileDescriptor desc, ref UnderlayAttachDlgSettings settings)
        {
            if (String.IsNullOrEmpty(file))
                return new PromptAttachResult();

            Type underlayType = desc.ReferenceType;
            Type underlayDefType = desc.DefinitionType;

            UnderlaySheets sheets = null;
            try
            {
                // retrieve population information
                sheets = AttachUnderlayDialog.GetSheets(file, host, desc, false, true);
                // A file whose sheets can't be read returns Error, so DispatchAttach reports
                // failure.
                if (sheets == null)
                {
                    return new PromptAttachResult(PromptStatus.Error);
                }

                using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                {
                    using (AttachUnderlayDialog myDialog = new AttachUnderlayDialog(file, host, sheets, desc))
                    {
                        // A ref parameter can't be used inside an anonymous method, so a local
                        // copy is captured; the Load handler applies it when the form loads.
                        UnderlayAttachDlgSettings nonRefSettings = settings;
                        myDialog.Load += delegate(object sender, EventArgs e)
                    {
                        myDialog.SetInitialState(nonRefSettings);
                    };
                        // Any dialog result other than OK returns an empty result without touching
                        // settings.
                        if (DialogResult.OK != Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(myDialog))
                        {
                            return new PromptAttachResult();
                        }

                        try
                        {
                            UnderlayAttachDlgParameters[] param = myDialog.Result;
                            if (param != null)
                            {
                                // The worker works in the innermost open transaction, the one
                                // started here, so this commit is what keeps its references.
                                if (!UnderlayAttachWorker(param, underlayType, underlayDefType))
                                {
                                    return new PromptAttachResult();
                                }
                                settings = myDialog.Settings;
                                trans.Commit();
                                return new PromptAttachResult(PromptStatus.OK);
                            }
                            else
                            {
                                return new PromptAttachResult(PromptStatus.Error);
                            }
                        }
                        catch (Runtime.Exception e)
                        {
                            // Error status 180 becomes an Error result; any other runtime error is
                            // rethrown.
                            if ((int)e.ErrorStatus == 180)
                            {
                                return new PromptAttachResult(PromptStatus.Error);
                            }
                            throw;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Sheets are disposed on every path, including early returns and rethrown
                // exceptions.
                if (sheets != null) sheets.Dispose();
            }
        }

        /// <summary>
        /// Repeats select-then-attach until the user cancels the file prompt or an attach succeeds,
        /// so a failed attach reopens the file prompt. fileType passes by ref, so a retry starts
        /// from the type last chosen. Every exception is swallowed.
        /// </summary>
        public static void SelectAndDispatch(ValidateFileType.FileType fileType)
        {
            try
            {
                string[] fileArray = null;
                do
                {
                    fileArray = SelectFileDialog(true, ref fileType);
                } while (fileArray != null && !DispatchAttach(fileArray, fileType));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Throws error status 335 when called in application context. With no file it asks for one
        /// in DWF-only mode and leaves the dialog's file controls enabled; with a given file those
        /// controls are disabled.
        /// </summary>
        public static PromptAttachResult AttachDwf(string file)
        {
            bool SetAttachControlState = true;
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.IsApplicationContext)
                Interop.ThrowExceptionForErrorStatus(335);

            if (String.IsNullOrEmpty(file))
            {
                ValidateFileType.FileType type = ValidateFileType.FileType.ekDwf;
                string[] fileArray = SelectFileDialog(false, ref type);
                if (fileArray != null)
                    file = fileArray[0];
                if (String.IsNullOrEmpty(file))
                    return new PromptAttachResult();
                SetAttachControlState = false;
            }

            m_dwfAttachSettings.DisableFileControls = SetAttachControlState;
            CurrentCmdFileType = ValidateFileType.FileType.ekDwf;
            return AttachDialog(file, Autodesk.AutoCAD.DatabaseServices.UnderlayHost.DwfHost, m_DwfFileDesc, ref m_dwfAttachSettings);
        }

        [CommandMethod("AcUnderlayCommands", "DWFATTACH", "DWFATTACH", CommandFlags.Modal, "DWFATTACHCMDLINE")]
        public static void DwfAttach()
        {
            // The DWF command runs the shared select-and-dispatch loop with the DWF type.
            SelectAndDispatch(ValidateFileType.FileType.ekDwf);
        }

        [CommandMethod("AcUnderlayCommands", "-DWFATTACH", "-DWFATTACH", CommandFlags.Modal, "DWFATTACHCMDLINE")]
        public static void DwfAttachCmdLine()
        {
            // Command-line form: AttachCmdLine gets the DWF host and the sheet label, and the
            // transaction is committed only when it reports success.
            string sheetString = LocalResources.GetString("IDS_SHEET");
            Autodesk.AutoCAD.DatabaseServices.UnderlayHost host = Autodesk.AutoCAD.DatabaseServices.UnderlayHost.DwfHost;
            using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                if (AttachCmdLine(host, sheetString, m_DwfFileDesc, false))
                {
                    trans.Commit();
                }
            }
        }

        [CommandMethod("AcUnderlayCommands", "DWFCLIP", "DWFCLIP", CommandFlags.UsePickSet, "DWFCLIP")]
        public static void DwfClip()
        {
            // Single selection from the pickfirst set or a prompt; index 0 is Null on cancel, and
            // ClipCmd runs only for a real id.
            ObjectId[] ids = GetClipSelection(m_DwfFileDesc.ReferenceType, false);
            ObjectId id = ids[0];
            if (id != ObjectId.Null)
            {
                ClipCmd cmd = new ClipCmd();
                cmd.Execute(id, m_DwfFileDesc.DisplayName);
            }
        }

        /// <summary>
        /// Both the dashed and plain names run the same command-line adjust flow.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "-DWFADJUST", "-DWFADJUST", CommandFlags.UsePickSet, "DWFADJUSTCMDLINE")]
        [CommandMethod("AcUnderlayCommands", "DWFADJUST", "DWFADJUST", CommandFlags.UsePickSet, "DWFADJUSTCMDLINE")]
        public static void DwfAdjustCmdLine()
        {
            AdjustCmdLn(m_DwfFileDesc.DisplayName,
                m_DwfFileDesc.ReferenceType);
        }

        [CommandMethod("AcUnderlayCommands", "DWFLAYERS", "DWFLAYERS", CommandFlags.UsePickSet, "DWFLAYERS")]
        public static void DwfLayers()
        {
            // Single DWF selection; the layer command runs only for a real id.
            ObjectId[] ids = GetLayersSelection(m_DwfFileDesc.ReferenceType);
            ObjectId id = ids[0];
            if (id != ObjectId.Null)
            {
                LayersCmd cmd = new LayersCmd();
                cmd.Execute(id, ValidateFileType.FileType.ekDwf);
            }
        }

        /// <summary>
        /// Same flow as AttachDwf for DGN: throws error status 335 in application context, asks for
        /// a file when none is given, and disables file controls when one is.
        /// </summary>
        public static PromptAttachResult AttachDgn(string file)
        {
            bool SetAttachControlState = true;
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.IsApplicationContext)
                Interop.ThrowExceptionForErrorStatus(335);

            if (String.IsNullOrEmpty(file))
            {
                ValidateFileType.FileType type = ValidateFileType.FileType.ekDgn;
                string[] fileArray = SelectFileDialog(false, ref type);
                if (fileArray != null)
                    file = fileArray[0];
                if (String.IsNullOrEmpty(file))
                    return new PromptAttachResult();
                SetAttachControlState = false;
            }

            m_dgnAttachSettings.DisableFileControls = SetAttachControlState;
            CurrentCmdFileType = ValidateFileType.FileType.ekDgn;

            return AttachDialog(file, Autodesk.AutoCAD.DatabaseServices.UnderlayHost.DgnDocHost, m_DgnFileDesc, ref m_dgnAttachSettings);
        }

        [FileExistsCondition("acdgnio.dbx")]
        [CommandMethod("AcUnderlayCommands", "DGNATTACH", "DGNATTACH", CommandFlags.Modal, "DGNATTACHCMDLINE")]
        public static void DgnAttach()
        {
            // The DGN command runs the shared select-and-dispatch loop with the DGN type.
            SelectAndDispatch(ValidateFileType.FileType.ekDgn);
        }

        /// <summary>
        /// Native entry point exported by AcXrefEsw.arx, called by DgnBind.
        /// </summary>
        [DllImport("AcXrefEsw.arx", EntryPoint = "DgnBindOperator")]
        static extern void DgnBindOperator();

        [FileExistsCondition("acdgnio.dbx")]
        [CommandMethod("AcUnderlayCommands", "-DGNBIND", "-DGNBIND", CommandFlags.Modal, "DGNBINDCMDLINE")]
        public static void DgnBind()
        {
            // The module is loaded through the dynamic linker when not already loaded, before the
            // native call.
            if (!Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.IsModuleLoaded("AcXrefEsw.arx"))
                Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.LoadModule("AcXrefEsw.arx", false, true);
            DgnBindOperator();
        }

        [CommandMethod("AcUnderlayCommands", "-DGNATTACH", "-DGNATTACH", CommandFlags.Modal, "DGNATTACHCMDLINE")]
        [FileExistsCondition("acdgnio.dbx")]
        public static void DgnAttachCmdLine()
        {
            // DGN command-line attach uses the model label and commits only when AttachCmdLine
            // reports success.
            string modelSpaceString = LocalResources.GetString("IDS_MODEL");
            Autodesk.AutoCAD.DatabaseServices.UnderlayHost host = Autodesk.AutoCAD.DatabaseServices.UnderlayHost.DgnDocHost;
            using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                if (AttachCmdLine(host, modelSpaceString, m_DgnFileDesc, false))
                {
                    trans.Commit();
                }
            }
        }

        [CommandMethod("AcUnderlayCommands", "DGNCLIP", "DGNCLIP", CommandFlags.UsePickSet, "DGNCLIP")]
        public static void DgnClip()
        {
            // Single DGN selection; ClipCmd runs only for a real id.
            ObjectId[] ids = GetClipSelection(m_DgnFileDesc.ReferenceType, false);
            ObjectId id = ids[0];
            if (id != ObjectId.Null)
            {
                ClipCmd cmd = new ClipCmd();
                cmd.Execute(id, m_DgnFileDesc.DisplayName);
            }
        }

        [CommandMethod("AcUnderlayCommands", "-DGNADJUST", "-DGNADJUST", CommandFlags.UsePickSet, "DGNADJUSTCMDLINE")]
        [CommandMethod("AcUnderlayCommands", "DGNADJUST", "DGNADJUST", CommandFlags.UsePickSet, "DGNADJUSTCMDLINE")]
        public static void DgnAdjustCmdLine()
        {
            // Both names run the command-line adjust flow for DGN references.
            AdjustCmdLn(m_DgnFileDesc.DisplayName,
                m_DgnFileDesc.ReferenceType);
        }

        [CommandMethod("AcUnderlayCommands", "DGNLAYERS", "DGNLAYERS", CommandFlags.UsePickSet, "DGNLAYERS")]
        public static void DGNLayers()
        {
            // Single DGN selection; the layer command runs only for a real id.
            ObjectId[] ids = GetLayersSelection(m_DgnFileDesc.ReferenceType);
            ObjectId id = ids[0];
            if (id != ObjectId.Null)
            {
                LayersCmd cmd = new LayersCmd();
                cmd.Execute(id, ValidateFileType.FileType.ekDgn);
            }
        }

        /// <summary>
        /// Carries no command attribute; runs the select-and-dispatch loop for raster images.
        /// </summary>
        public static void ImageAttach()
        {
            SelectAndDispatch(ValidateFileType.FileType.ekImage);
        }

        /// <summary>
        /// Carries no command attribute; runs the select-and-dispatch loop for drawing files.
        /// </summary>
        public static void XrefAttach()
        {
            SelectAndDispatch(ValidateFileType.FileType.ekDwg);
        }

        /// <summary>
        /// Throws error status 335 in application context. Unlike the DWF and DGN versions there is
        /// no file prompt: an empty file name gives an empty result from AttachDialog, and
        /// DisableFileControls is left as it was.
        /// </summary>
        public static PromptAttachResult AttachPdf(string file)
        {
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.IsApplicationContext)
                Interop.ThrowExceptionForErrorStatus(335);
            CurrentCmdFileType = ValidateFileType.FileType.ekPdf;
            return AttachDialog(file, Autodesk.AutoCAD.DatabaseServices.UnderlayHost.PdfHost, m_PdfFileDesc, ref m_pdfAttachSettings);
        }

        [CommandMethod("AcUnderlayCommands", "PDFATTACH", "PDFATTACH", CommandFlags.Modal, "PDFATTACHCMDLINE")]
        [FileExistsCondition("PDFNetC.dll")]
        public static void PdfAttach()
        {
            // The PDF command runs the shared select-and-dispatch loop with the PDF type.
            SelectAndDispatch(ValidateFileType.FileType.ekPdf);
        }

        [FileExistsCondition("PDFNetC.dll")]
        [CommandMethod("AcUnderlayCommands", "-PDFATTACH", "-PDFATTACH", CommandFlags.Modal, "PDFATTACHCMDLINE")]
        public static void PdfAttachCmdLine()
        {
            // PDF command-line attach uses the sheet label and commits only when AttachCmdLine
            // reports success.
            string sheetString = LocalResources.GetString("IDS_SHEET");
            Autodesk.AutoCAD.DatabaseServices.UnderlayHost host = Autodesk.AutoCAD.DatabaseServices.UnderlayHost.PdfHost;
            using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                if (AttachCmdLine(host, sheetString, m_PdfFileDesc, false))
                {
                    trans.Commit();
                }
            }
        }

        [CommandMethod("AcUnderlayCommands", "ATTACH", "ATTACH", CommandFlags.Modal, "ATTACH")]
        public static void Attach()
        {
            // Starting from ekAll keeps the all-types dialog, and the chosen filter decides the
            // attach path.
            SelectAndDispatch(ValidateFileType.FileType.ekAll);
        }

        [CommandMethod("AcUnderlayCommands", "-ATTACH", "-ATTACH", CommandFlags.Modal, "ATTACHCMDLINE")]
        public static void AttachCmdLine()
        {
            using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                // Null host, label and descriptor with the flag set make AttachCmdLine handle any
                // file type.
                if (AttachCmdLine(null, null, null, true))
                {
                    trans.Commit();
                }
            }
        }


        [CommandMethod("AcUnderlayCommands", "PDFCLIP", "PDFCLIP", CommandFlags.UsePickSet, "PDFCLIP")]
        [FileExistsCondition("PDFNetC.dll")]
        public static void PdfClip()
        {
            // Single PDF selection; ClipCmd runs only for a real id.
            ObjectId[] ids = GetClipSelection(m_PdfFileDesc.ReferenceType, false);
            ObjectId id = ids[0];
            if (id != ObjectId.Null)
            {
                ClipCmd cmd = new ClipCmd();
                cmd.Execute(id, m_PdfFileDesc.DisplayName);
            }
        }

        [CommandMethod("AcUnderlayCommands", "ULAYERS", "ULAYERS", CommandFlags.UsePickSet, "ULAYERS")]
        public static void ULayers()
        {
            // Only the pickfirst set is used; the id, Null included, goes to the layer command
            // with the all-types flag.
            ObjectId id = GetSingleSelected();
            LayersCmd cmd = new LayersCmd();
            cmd.Execute(id, ValidateFileType.FileType.ekAll);
        }

        [CommandMethod("AcUnderlayCommands", "CLIP", "CLIP", CommandFlags.UsePickSet, "CLIP")]
        public static void Clip()
        {
            // Generic clip: the selection accepts any type allowed by the checkAll test, the
            // object's runtime type is read in a short transaction, and the matching clip path
            // runs.
            ObjectId[] ids = GetClipSelection(null, true);
            ObjectId id = ids[0];
            if (id != ObjectId.Null)
            {
                Type type = null;
                using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                {
                    DBObject obj = trans.GetObject(id, OpenMode.ForRead);
                    type = obj.GetType();
                    trans.Commit();
                }

                // The three underlay types share ClipCmd and differ only in display name.
                if (type == m_DwfFileDesc.ReferenceType)
                {
                    ClipCmd cmd = new ClipCmd();
                    cmd.Execute(id, m_DwfFileDesc.DisplayName);
                }
                else if (type == m_DgnFileDesc.ReferenceType)
                {
                    ClipCmd cmd = new ClipCmd();
                    cmd.Execute(id, m_DgnFileDesc.DisplayName);
                }
                else if (type == m_PdfFileDesc.ReferenceType)
                {
                    ClipCmd cmd = new ClipCmd();
                    cmd.Execute(id, m_PdfFileDesc.DisplayName);
                }
                else if (type == m_IsmFileDesc.ReferenceType)
                {
                    // Raster images use the image clip helper with the id.
                    AttachUtil.ImageClip(id);
                }
                else if (type == m_BlkFileDesc.ReferenceType)
                {
                    Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                    // XClip and VPClip take their object from the pickfirst set, so the picked id
                    // is set as the implied selection first.
                    ed.SetImpliedSelection(new ObjectId[] { ids[0] }); 
                    AttachUtil.XClip();
                }

                else if (type == m_VportFileDesc.ReferenceType)
                {
                    Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                    ed.SetImpliedSelection(new ObjectId[] { ids[0] });
                    AttachUtil.VPClip();
                }
                else
                {
                    // Any other entity was accepted only as the clip boundary of a non-rectangular
                    // viewport, so that viewport's type is checked again before VPClip runs on the
                    // picked boundary.
                    LayoutManager lm = LayoutManager.Current;
                    ObjectId vpId = lm.GetNonRectangularViewportIdFromClipId(id);
                    if (vpId != ObjectId.Null)
                    {
                        Type vpType = null;
                        using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                        {
                            DBObject obj = trans.GetObject(vpId, OpenMode.ForRead);
                            vpType = obj.GetType();
                            trans.Commit();
                        }

                        if (vpType == m_VportFileDesc.ReferenceType)
                        {
                            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                            ed.SetImpliedSelection(new ObjectId[] { ids[0] });
                            AttachUtil.VPClip();
                        }

                    }
                }
            }
        }

        [CommandMethod("AcUnderlayCommands", "-PDFADJUST", "-PDFADJUST", CommandFlags.UsePickSet, "PDFADJUSTCMDLINE")]
        [CommandMethod("AcUnderlayCommands", "PDFADJUST", "PDFADJUST", CommandFlags.UsePickSet, "PDFADJUSTCMDLINE")]
        [FileExistsCondition("PDFNetC.dll")]
        public static void PdfAdjustCmdLine()
        {
            // Both names run the command-line adjust flow for PDF references.
            AdjustCmdLn(m_PdfFileDesc.DisplayName,
                m_PdfFileDesc.ReferenceType);
        }

        [CommandMethod("AcUnderlayCommands", "ADJUST", "ADJUST", CommandFlags.UsePickSet, "ADJUSTCMDLINE")]
        public static void AdjustCmdLine()
        {
            // The selection returns a single object or objects of one type, so the first object's
            // type picks the handler for the whole set; a lone Null or an empty array is skipped.
            ObjectId[] ids = GetAdjustAllSelection();
            if (ids.Length > 0 && (ids.Length != 1 || ids[0] != ObjectId.Null))
            {
                Type type = null;
                using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                {
                    DBObject obj = trans.GetObject(ids[0], OpenMode.ForRead);
                    type = obj.GetType();
                    trans.Commit();
                }

                // A type matching none of these branches leaves the selection unchanged.
                if (type == m_DwfFileDesc.ReferenceType)
                {
                    AdjustCmdLn(ids, m_DwfFileDesc.DisplayName,
                        m_DwfFileDesc.ReferenceType);
                }
                else if (type == m_DgnFileDesc.ReferenceType)
                {
                    AdjustCmdLn(ids, m_DgnFileDesc.DisplayName,
                        m_DgnFileDesc.ReferenceType);
                }
                else if (type == m_PdfFileDesc.ReferenceType)
                {
                    AdjustCmdLn(ids, m_PdfFileDesc.DisplayName,
                        m_PdfFileDesc.ReferenceType);
                }
                else if (type == m_IsmFileDesc.ReferenceType)
                {
                    // Raster images go to the image adjust helper with all ids.
                    AttachUtil.ImageAdjust(ids);
                }
            }
        }

        [CommandMethod("AcUnderlayCommands", "PDFLAYERS", "PDFLAYERS", CommandFlags.UsePickSet, "PDFLAYERS")]
        [FileExistsCondition("PDFNetC.dll")]
        public static void PdfLayers()
        {
            // Single PDF selection; the layer command runs only for a real id.
            ObjectId[] ids = GetLayersSelection(m_PdfFileDesc.ReferenceType);
            ObjectId id = ids[0];
            if (id != ObjectId.Null)
            {
                LayersCmd cmd = new LayersCmd();
                cmd.Execute(id, ValidateFileType.FileType.ekPdf);
            }
        }
    }
}
