/*
 * Computes a 3D bounding box for an entity, correcting two cases where the entity's own
 * GeometricExtents is not used as it stands. For a multi-insert block, the box of a single insert
 * is widened by the extra rows and columns. For MText, the box is rebuilt from location, actual
 * size and rotation, and multi-column MText is exploded so that each column piece is measured on
 * its own. Every other entity returns GeometricExtents unchanged.
 */
using System;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;


namespace Autodesk.AutoCAD.ExportLayout
{
    public sealed class GeometricExtentsCalculator
    {

        public static Extents3d GetGeometricExtents(Entity ent)
        {
            var blkRef = ent as MInsertBlock;
            if (blkRef != null)
            {
                var extents = ent.GeometricExtents;
                Autodesk.AutoCAD.Geometry.Matrix3d mtrx = blkRef.BlockTransform;
                var cs3d = mtrx.CoordinateSystem3d;
                var yAxis = cs3d.Yaxis;
                var Yn = yAxis.GetNormal();
                // Beyond the first instance the array adds (Rows - 1) times RowSpacing along the
                // block's Y axis, e.g. 3 rows at 10 units gives 20.
                var ydist = blkRef.RowSpacing * (blkRef.Rows - 1);
                var Yvec = ydist * Yn;
                var xAxis = cs3d.Xaxis;
                var Xn = xAxis.GetNormal();
                // The same rule applies along the X axis: 4 columns spaced 5 apart add 15.
                var xdist = blkRef.ColumnSpacing * (blkRef.Columns - 1);
                var Xvec = xdist * Xn;
                var vec = Xvec + Yvec;
                // The row and column offsets are combined into one vector before the box is
                // widened.
                extents.ExpandBy(vec);
                return extents;
            }

            var mtext = ent as Autodesk.AutoCAD.DatabaseServices.MText;
            if (mtext != null)
            {
                // MText containing multiple columns will not give accurate geometry extents
                // so we have to construct it ourselves
                if (mtext.ColumnType != ColumnType.NoColumns && mtext.ColumnCount > 1)
                {
                    var extentsFull = new Autodesk.AutoCAD.DatabaseServices.Extents3d();
                    var fAccurate = true;
                    var objs = new DBObjectCollection();
                    try
                    {
                        // A failed Explode is caught and ignored, which leaves objs empty so the
                        // code falls back to the single-box calculation below.
                        mtext.Explode(objs);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        var es = ex.ErrorStatus;
                    }

                    if (objs.Count > 0)
                    {
                        for (var i = 0; i < objs.Count; i++)
                        {
                            var obj = objs[i];
                            var mtextLine = obj as Autodesk.AutoCAD.DatabaseServices.MText;
                            if (mtextLine != null)
                            {
                                // Cleared once any piece is MText; only then is extentsFull
                                // returned in place of the single-box result.
                                fAccurate = false;
                                var extents = AccurateMTextExtents(mtextLine);
                                extentsFull.AddExtents(extents);
                            }
                            // Exploded pieces are new objects owned here, so each one is disposed
                            // after measuring, whatever its type.
                            if (obj != null)
                                obj.Dispose();
                        }
                    }
                    objs.Dispose();
                    if (!fAccurate)
                        return extentsFull;
                }
                // Reached for single-column MText, or when no exploded piece was MText.
                return AccurateMTextExtents(mtext);
            }

            return ent.GeometricExtents;
        }

        protected static Extents3d AccurateMTextExtents(Autodesk.AutoCAD.DatabaseServices.MText mtext)
        {
            // Returned unchanged when mtext is null.
            var Extents = new Autodesk.AutoCAD.DatabaseServices.Extents3d();
            if (mtext != null)
            {
                double actualWidth = mtext.ActualWidth;
                double actualHeight = mtext.ActualHeight;
                var loc = mtext.Location;
                var pt = loc;
                // The corners are laid out from Location going right by ActualWidth and down by
                // ActualHeight. For example, Location (0,10) with width 5 and height 2 gives a box
                // from (0,8) to (5,10).
                Extents.AddPoint(loc);

                Point3d pt1 = new Point3d(pt.X, pt.Y - actualHeight, pt.Z);
                Extents.AddPoint(pt1);

                Point3d pt2 = new Point3d(pt.X + actualWidth, pt.Y, pt.Z);
                Extents.AddPoint(pt2);

                Point3d pt3 = new Point3d(pt.X + actualWidth, pt.Y - actualHeight, pt.Z);
                Extents.AddPoint(pt3);

                // If the MTEXT is rotated, we need to re-transform its extents based on the rotation
                double rot = mtext.Rotation;
                double tol = 1.0e-6;
                // Rotations within 1e-6 of zero count as none; otherwise the box is rotated by rot
                // about the MText normal through Location.
                if ((rot < tol && rot > -tol) == false)
                {
                    var normal = mtext.Normal;
                    var mtx = Matrix3d.Rotation(rot, normal, pt);
                    Extents.TransformBy(mtx);
                }
            }
            return Extents;
        }
    }
}
