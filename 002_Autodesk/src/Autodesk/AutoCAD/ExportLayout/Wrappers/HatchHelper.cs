/*
 * An empty sealed class with no fields, methods or properties.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ExportLayout.Wrappers
{
    public sealed class HatchHelper
    {
    }
}
