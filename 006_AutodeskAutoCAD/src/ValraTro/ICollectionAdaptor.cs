/*
 * Declares a common way to enumerate a customization collection and to clone an element into it
 * before a given element, with the action passed by ref.
 */
using System.Collections;

using Autodesk.AutoCAD.Customization;

namespace Autodesk.AutoCAD.ValraTro
{
    interface ICollectionAdaptor
    {
        IEnumerator GetEnumerator();
        CustomizationElement Clone( CustomizationElement source, 
                                    CustomizationElement insertBefore,
                                    ref ContainerCloneAction action );
    }
}
