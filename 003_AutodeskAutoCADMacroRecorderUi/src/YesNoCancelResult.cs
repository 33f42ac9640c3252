/*
 * Defines three outcomes, Yes, No and Cancel; with no explicit values they are numbered 0, 1 and
 * 2.
 */
namespace Autodesk.AutoCAD.MacroRecorderUi
{
    public enum YesNoCancelResult
    {
        Yes, No, Cancel
    } ;
}
