/*
 * Moves the selected entities between paper space and model space of the active drawing, mapping
 * them through a layout viewport so they keep their apparent place and size. The constructor does
 * all the work in one transaction. It finds the viewports, prompts for a selection, drops
 * viewports and loosens hatch associativity, picks the mapping viewport, then reparents and
 * transforms the entities. GetViewToPaperTransform builds the model-to-paper matrix, and the
 * paper-to-model case uses its inverse. Any early return or exception disposes the transaction
 * uncommitted, so nothing changes.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;

namespace Autodesk.AutoCAD.LayerTools
{
	public class ChSpaceCmd
	{
		/// <summary>
		/// Assigned in the constructor before GetViewport can run, since GetViewport prompts
		/// through ed.
		/// </summary>
		Database db;
		TransactionManager tm;
		Editor ed;

		/// <summary>
		/// Runs the whole command on construction; exceptions are caught and written to the command
		/// line once the editor is known.
		/// </summary>
		public ChSpaceCmd()
		{
			try
			{
				db = Application.DocumentManager.MdiActiveDocument.Database;
				tm = db.TransactionManager;
				ed = Application.DocumentManager.MdiActiveDocument.Editor;

				using (Transaction t = tm.StartTransaction())
				{
					BlockTable bt = (BlockTable)t.GetObject(db.BlockTableId, OpenMode.ForRead);
					BlockTableRecord modelSpace = t.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
					BlockTableRecord paperSpace = t.GetObject(bt[BlockTableRecord.PaperSpace], OpenMode.ForWrite) as BlockTableRecord;

					Viewport activeViewport = null;
					Viewport floatingViewport = null;

					bool multipleViewports = false;
					int viewportCount = 0;
					// Viewport number 1 is the layout's own paper-space viewport; each other
					// switched-on viewport is counted, and the last one seen becomes the default
					// mapping viewport.
					foreach (ObjectId id in paperSpace)
					{
						Viewport viewport = t.GetObject(id, OpenMode.ForRead) as Viewport;
						if (viewport != null)
						{
							if (viewport.Number == 1)
							{
								floatingViewport = viewport;
							}
							else if (viewport.On == true)
							{
								activeViewport = viewport;
								viewportCount++;
							}

							// Scanning stops once the paper-space viewport and a second
							// switched-on viewport are found, because that is enough to make the
							// user choose later.
							if ((activeViewport != null) && (floatingViewport != null) && (viewportCount > 1))
							{
								multipleViewports = true;
								break;
							}
						}
					}

					if (activeViewport == null)
					{
						ed.WriteMessage(LocalResources.GetString("CHSPACE_NOVIEWPORTS") + "\n");
						return;
					}

					// Get the selection set 
					ObjectIdCollection ids = new ObjectIdCollection();
					PromptSelectionOptions pso = new PromptSelectionOptions();
					pso.RejectObjectsOnLockedLayers = true;
					pso.RejectObjectsFromNonCurrentSpace = true;
					// The prompt repeats when every picked object was a viewport and ids stayed
					// empty; cancelling ends the command.
					while (ids.Count == 0)
					{
						PromptSelectionResult promptResult = ed.GetSelection(pso);
						if (promptResult.Status != PromptStatus.OK)
						{
							return;
						}

						SelectionSet selection = promptResult.Value;
						ObjectIdCollection selectedIds = new ObjectIdCollection(selection.GetObjectIds());
						ObjectIdCollection otherReactorsToRemove = new ObjectIdCollection();
						ObjectIdCollection reactorsToRemove;
						int numIgnoredViewports = 0;

						// Ignore the viewport(s) that is (are) part of the selection and remove them from the collection
						selection.GetObjectIds();
						foreach (ObjectId id in selectedIds)
						{
							Entity ent = t.GetObject(id, OpenMode.ForRead) as Entity;
							LayerTableRecord layer = t.GetObject(ent.LayerId, OpenMode.ForRead) as LayerTableRecord;

							Viewport vp = ent as Viewport;
							// Viewports are never moved, and a non-rectangular clip boundary is
							// noted so it stays in its space.
							if (vp != null)
							{
								numIgnoredViewports++;
								if (vp.NonRectClipOn)
								{
									otherReactorsToRemove.Add(vp.NonRectClipEntityId);
								}
								continue;
							}
							ids.Insert(0, id);

							reactorsToRemove = ent.GetPersistentReactorIds();
							if (reactorsToRemove != null)
							{
								foreach (ObjectId reactorID in reactorsToRemove)
								{
									// Reactors are opened even if erased or on a locked layer;
									// only associative hatches are acted on.
									Hatch hatch = t.GetObject(reactorID, OpenMode.ForWrite, true, true) as Hatch;
									if (hatch == null || !hatch.Associative) continue;

									// Associativity is dropped when a hatch and its boundaries
									// would end up in different spaces: a selected hatch with any
									// unselected boundary, or an unselected hatch with any
									// selected boundary.
									if (selectedIds.Contains(reactorID))
									{
										foreach (ObjectId assocID in hatch.GetAssociatedObjectIds())
										{
											if (!selectedIds.Contains(assocID))
											{
												hatch.Associative = false;
												break;
											}
										}
										continue;
									}
									foreach (ObjectId assocID in hatch.GetAssociatedObjectIds())
									{
										if (selectedIds.Contains(assocID))
										{
											hatch.Associative = false;
											break;
										}
									}
								}
							}
						}
						// Done after the whole selection is scanned, so a clip boundary is dropped
						// whichever order it was picked in.
						foreach( ObjectId vpId in otherReactorsToRemove)
						{
						    ids.Remove(vpId);
						}

						// Warn the user if viewports are being ignored
						if (numIgnoredViewports > 0)
						{
							ed.WriteMessage(LocalResources.GetString("CHSPACE_IGNORINGVPORTS") + "\n", numIgnoredViewports);
						}
					}

					String sourceName = ""; String targetName = "";
					double scaleFactor = -1.0;
					BlockTableRecord targetSpace;
					Matrix3d viewToPaperModel;
					Viewport curViewport = t.GetObject(ed.CurrentViewportObjectId, OpenMode.ForRead) as Viewport;
					// On the model tab the current viewport is no layout viewport: nothing to map.
					if (curViewport == null)
					{
						ed.WriteMessage(LocalResources.GetString("CHSPACE_NOVIEWPORTS") + "\n");
						return;
					}
					// Current viewport 1 means the user is in paper space, so objects go to model
					// space through the inverse mapping; otherwise they move from the floating
					// viewport into paper space.
					if (curViewport.Number == 1)
					{
						sourceName = LocalResources.GetString("CHSPACE_PAPERSPACE");
						targetName = LocalResources.GetString("CHSPACE_MODELSPACE");
						ed.SwitchToModelSpace();
						if (multipleViewports)
						{
							activeViewport = GetViewport(LocalResources.GetString("CHSPACE_SETTARGETACTIVE"), t);
							if (activeViewport == null)
							{
								return;
							}
						}
						targetSpace = modelSpace;
						// With a viewport scale of 0.5, scaleFactor is 2 and the inverse matrix
						// doubles the geometry.
						scaleFactor = 1 / activeViewport.CustomScale;
						viewToPaperModel = GetViewToPaperTransform(activeViewport).Inverse();
					}
					else
					{
						sourceName = LocalResources.GetString("CHSPACE_MODELSPACE");
						targetName = LocalResources.GetString("CHSPACE_PAPERSPACE");
						if (multipleViewports)
						{
							// Asked before switching to paper space, so the user picks the source
							// while still working in a floating viewport.
							activeViewport = GetViewport(LocalResources.GetString("CHSPACE_SETSOURCEACTIVE"), t);
							if (activeViewport == null)
							{
								return;
							}
						}
						viewToPaperModel = GetViewToPaperTransform(activeViewport);
						ed.SwitchToPaperSpace();
						targetSpace = paperSpace;
						scaleFactor = activeViewport.CustomScale;
					}
					// Reparents the entities first; each one is then transformed in place in its
					// new owner.
					targetSpace.AssumeOwnershipOf(ids);
					foreach (ObjectId id in ids)
					{
						Entity ent = t.GetObject(id, OpenMode.ForWrite) as Entity;
						if (ent != null)
						{
							ent.TransformBy(viewToPaperModel);

							Dimension dim = ent as Dimension;
							if (dim != null)
							{
								// For scale 0.5 into paper space, Dimscale halves and Dimlfac
								// doubles, so a dimension whose length shrinks from 20 to 10 still
								// reads 20.
								dim.Dimscale = dim.Dimscale * scaleFactor;
								dim.Dimlfac = dim.Dimlfac * (1 / scaleFactor);
							}

							Leader lea = ent as Leader;
							if (lea != null)
							{
								// Leaders only get their Dimscale scaled, keeping arrowheads and
								// text at the same apparent size.
								lea.Dimscale = lea.Dimscale * scaleFactor;
							}
						}
					}

					String msgString = LocalResources.GetString("CHSPACE_CHANGEDFROM");
					ed.WriteMessage(String.Format(msgString, ids.Count, sourceName, targetName) + "\n");
					msgString = LocalResources.GetString("CHSPACE_OBJECTSWERESCALED");
					ed.WriteMessage(String.Format(msgString, scaleFactor) + "\n");
					t.Commit();
				}
			}
			catch (System.Exception ex)
			{
				if (ed != null)
				{
					ed.WriteMessage(ex.Message + "\n");
				}
			}
		}

		private Viewport GetViewport(String prompt, Transaction t)
		{
			Viewport newViewport = null;

			PromptPointOptions ppo = new PromptPointOptions(prompt);
			ppo.AllowNone = true;
			PromptPointResult ppr;

			// Each picked point repeats the prompt; only Enter accepts the viewport current at
			// that moment.
			do
			{
				ppr = ed.GetPoint(ppo);

				if (ppr.Status == PromptStatus.None)
				{
					return t.GetObject(ed.CurrentViewportObjectId, OpenMode.ForRead) as Viewport;
				}
			} while (ppr.Status == PromptStatus.OK);

			// Reached on cancel or any other status, giving null, which makes the caller stop.
			return newViewport;
		}

		private Matrix3d GetViewToPaperTransform(Viewport viewModel)
		{
			Matrix3d matPlane;
			// Steps, applied in order: world to the view plane through ViewTarget, twist about Z,
			// scaling by CustomScale about the view center, then a shift onto the viewport's
			// paper-space center.
			matPlane = Matrix3d.WorldToPlane(new Plane(viewModel.ViewTarget, viewModel.ViewDirection));
			matPlane = Matrix3d.Rotation(viewModel.TwistAngle, new Vector3d(0, 0, 1), new Point3d(0, 0, 0)) * matPlane;

			Point2d pt1 = viewModel.ViewCenter;
			Point3d center = new Point3d(pt1.X, viewModel.ViewCenter.Y, 0);
			matPlane = Matrix3d.Scaling(viewModel.CustomScale, center) * matPlane;

			Point3d pt2 = viewModel.CenterPoint;
			// With CustomScale 0.5, ViewCenter (100,100) and CenterPoint (5,4), a view point
			// (120,100) scales to (110,100), then shifts by (-95,-96) to (15,4).
			Vector3d delta = new Vector3d(pt2.X - center.X, viewModel.CenterPoint.Y - center.Y, 0);

			matPlane = Matrix3d.Displacement(delta) * matPlane;
			return matPlane;
		}
	}
}
