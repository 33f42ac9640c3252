using System.Collections.Generic;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// The idle display states, one per macro name, and the one the panel shows while idle.
    /// </summary>
    public class UiDisplayStateCollection : Dictionary<string, UIDisplayState>
    {
        public UIDisplayState Current { get; set; } = UIDisplayState.NullState;
    }
}
