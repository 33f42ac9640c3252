/*
 * Pairs a customization element with its placement, meaning the element to insert after and an
 * offset, which start as null and zero.
 */
using Autodesk.AutoCAD.Customization;

namespace Autodesk.AutoCAD.ValraTro
{
    class CustElementLocation
    {
        public CustomizationElement CustElement;
        public CustomizationElement insertAfter;
        public int offset;
        public CustElementLocation( CustomizationElement CEin)
        {
            CustElement = CEin;
            insertAfter = null;
            offset = 0;
        }
    }

}
