/*
 * Pop hands the stack returned by regenBlockRefIdStack straight to PopRegenBlockRefId.
 */
using System.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ExportLayout.Wrappers
{
    public sealed class RegenBlockRefIdStack
    {
        public static unsafe void Pop()
        {
            Module1.PopRegenBlockRefId(Module1.regenBlockRefIdStack());
        }
    }
}
