/*
 * Static pass-throughs to native editor calls: SetCurrentViewport forwards its number unchecked,
 * while SwitchToModelSpace turns a non-OK status into an exception.
 */
using System.Runtime;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ExportLayout.Wrappers
{
    public sealed class AcInternalSvc
    {
        public static void SetCurrentViewport(int vpNumber)
        {
            Module1.acedSetCurrentVPort(vpNumber);
        }
        public static void SwitchToModelSpace()
        {
            var stat = Module1.acedMspaceModelDoc();
            if (stat != ErrorStatus.OK)
                Interop.ThrowExceptionForErrorStatus((int)stat);
        }
    }
}
