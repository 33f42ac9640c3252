/*
 * Declares the handler signature for UI state-change events, which pass the sender as Object plus
 * a UiStateChangeEventArgs.
 */
using System;
using Autodesk.AutoCAD.MacroRecorderUi;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    public delegate void UiStateChangeEventHandler(Object sender, UiStateChangeEventArgs ea);
}
