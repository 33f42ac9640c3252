/*
 * Numbers a set of layer commands from 1 to 14, so each command maps to a stable integer value.
 */
namespace Autodesk.AutoCAD.LayerTools
{
    public enum LayerCommand : int
    {
        LAYISO = 1,
        LAYOFF = 2,
        LAYON = 3,
        LAYCUR = 4,
        LAYFRZ = 5,
        LAYTHW = 6,
        LAYLCK = 7,
        LAYULK = 8,
        LAYVPI = 9,
        LAYMCH = 10,
        LAYDEL = 11,
        LAYMRG = 12,
        COPYTOLAYER = 13,
        LAYUNISO = 14,
    }
}
