/*
 * Classifies an entity against a boundary entity as inside it, outside it or crossing it, and
 * exposes a collection for trimmed result objects. Each call to CheckContainment resets all state,
 * then takes its verdict from CheckBoundingBoxContainment. The three Entity properties and
 * HasAccurateResults read the state that call leaves. Dispose releases every object in the result
 * collection, then the collection itself.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.ExportLayout
{
    public sealed partial class Trimmer : IDisposable
    {
        private enum Containment { InsideBoundary, OnBoundary, OutsideBoundary };

        public Trimmer()
        {
            // Before any check, EntityCompletelyInside reads true while HasAccurateResults is
            // false.
            _trimSucceeded = false;
            _containment = Containment.InsideBoundary;
            _trimmedResults = new DBObjectCollection();
        }

        public void CheckContainment(Entity ent, Entity boundary)
        {
            _trimmedResults.Clear();
            _trimSucceeded = false;
            // OnBoundary with _trimSucceeded false is the state left when the bounding-box test
            // returns neither inside nor outside.
            _containment = Containment.OnBoundary;

            var containment = CheckBoundingBoxContainment(ent, boundary);
            if (containment == Containment.OutsideBoundary)
            {
                // A clear inside or outside verdict counts as accurate and needs no trimmed
                // objects, so TrimResultObjects stays empty.
                _trimSucceeded = true;
                _containment = Containment.OutsideBoundary;
                return;
            }
            else if (containment == Containment.InsideBoundary)
            {
                _trimSucceeded = true;
                _containment = Containment.InsideBoundary;
                return;
            }
        }

        public DBObjectCollection TrimResultObjects
        {
            get { return _trimmedResults; }
        }

        private bool _trimSucceeded;
        public bool HasAccurateResults
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _trimSucceeded; }
        }

        private Containment _containment;

        public bool EntityCompletelyInside
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _containment == Containment.InsideBoundary; }
        }

        public bool EntityOnBoundary
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _containment == Containment.OnBoundary; }
        }

        public bool EntityCompletelyOutside
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _containment == Containment.OutsideBoundary; }
        }

        private DBObjectCollection _trimmedResults;

        private void DisposeRegionObjects()
        {
            if (_trimmedResults != null)
            {
                for (var i = 0; i < _trimmedResults.Count; i++)
                {
                    var obj = _trimmedResults[i];
                    if (obj != null && obj != null)
                    {
                        obj.Dispose();
                    }
                }
                _trimmedResults.Dispose();
                // Set to null so a second Dispose skips this block. After disposal,
                // TrimResultObjects returns null and CheckContainment would throw on Clear.
                _trimmedResults = null;
            }
        }

        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Only the disposing path releases the collection; a false argument does nothing.
            if (A_0)
            {
                DisposeRegionObjects();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
