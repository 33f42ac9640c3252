/*
 * Declares an empty sealed class; it has no members at all.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ExportLayout.Wrappers
{
    public sealed class FieldHelper
    {
    }
}
