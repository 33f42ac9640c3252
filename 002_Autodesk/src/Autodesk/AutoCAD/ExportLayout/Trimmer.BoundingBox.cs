using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ExportLayout
{
    // The missing half of the partial Trimmer: the bounding-box test that CheckContainment relies on.
    public sealed partial class Trimmer
    {
        /// <summary>
        /// Compares the two boxes in the plane (X and Y): the entity's box wholly within the
        /// boundary's is inside, boxes that do not meet are outside, anything else (or an entity
        /// without extents) is left on the boundary, undecided.
        /// </summary>
        private static Containment CheckBoundingBoxContainment(Entity ent, Entity boundary)
        {
            Extents3d e, b;
            try
            {
                e = GeometricExtentsCalculator.GetGeometricExtents(ent);
                b = GeometricExtentsCalculator.GetGeometricExtents(boundary);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                return Containment.OnBoundary;
            }
            if (e.MinPoint.X >= b.MinPoint.X && e.MaxPoint.X <= b.MaxPoint.X &&
                e.MinPoint.Y >= b.MinPoint.Y && e.MaxPoint.Y <= b.MaxPoint.Y)
                return Containment.InsideBoundary;

            if (e.MaxPoint.X < b.MinPoint.X || e.MinPoint.X > b.MaxPoint.X ||
                e.MaxPoint.Y < b.MinPoint.Y || e.MinPoint.Y > b.MaxPoint.Y)
                return Containment.OutsideBoundary;

            return Containment.OnBoundary;
        }
    }
}
