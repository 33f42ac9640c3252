/*
 * Declares the handler signature for node-selection events; the sender is typed only as Object,
 * and the arguments carry nothing beyond EventArgs.
 */
using System;
using Autodesk.AutoCAD.MacroRecorderUi;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    public delegate void UiNodeSelectedEventHandler(Object senderNode, EventArgs ea);
}
