/*
 * Orders layer names for generic sorting through AutoCAD's natural layer-name comparison, treating
 * null names as empty strings.
 */
using System.Collections.Generic;

namespace Autodesk.AutoCAD.LayerTools
{
    class LayerNameCompare : IComparer<string>
    {
        public int Compare(string strValue1, string strValue2)
        {
            // Null arguments are replaced with empty strings before the comparison, so a null name
            // sorts exactly like an empty one.
            if(strValue1 == null)
            {
                strValue1 = "";
            }
            if (strValue2 == null)
            {
                strValue2 = "";
            }
            return Autodesk.AutoCAD.Internal.Utils.LayerNameCompareNatural(strValue1, strValue2);
        }
    }
}
