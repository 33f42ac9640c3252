using System;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// What changed in the recorder UI: the event, the display state now current, the one before
    /// and, for a selection change, the node selected.
    /// </summary>
    public class UiStateChangeEventArgs : EventArgs
    {
        public UiStateChangeEventArgs(StateChangeEvent id, UIDisplayState newState, UIDisplayState oldState)
            : this(id, newState, oldState, null)
        {
        }

        public UiStateChangeEventArgs(StateChangeEvent id, UIDisplayState newState, UIDisplayState oldState, IUiNode node)
        {
            Id = id;
            NewState = newState;
            OldState = oldState;
            Node = node;
        }

        public StateChangeEvent Id { get; }
        public UIDisplayState NewState { get; }
        public UIDisplayState OldState { get; }
        public IUiNode Node { get; }
    }
}
