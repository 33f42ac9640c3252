/*
 * Owns a native class-iterator pointer, which NewIterator allocates through the private
 * constructor and DeleteIterator releases, ignoring null. The Flags values are separate bits, so
 * they can be combined with OR.
 */
using System;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ExportLayout.Wrappers
{
    public sealed class ClassIterator
    {
        [Flags]
        public enum Flags
        {
            AllClasses = 1,
            CustomClasses = 2,
            ProxyClasses = 4
        }

        private unsafe AcDbClassIterator* _unmgdClassIter;

        public static ClassIterator NewIterator() { return new ClassIterator(); }

        public static unsafe void DeleteIterator(ClassIterator iter)
        {
            if (iter != null)
            {
                Module1.DeleteClassIterator(iter._unmgdClassIter);
            }
        }

        private unsafe ClassIterator()
        {
            _unmgdClassIter = Module1.NewClassIterator();
        }
    }
}
