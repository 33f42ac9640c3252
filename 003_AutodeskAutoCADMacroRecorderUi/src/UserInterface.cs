using System.Web;
using System.Diagnostics;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal.Windows.Utility;
using System.Collections.ObjectModel;

using Autodesk.AutoCAD.MacroRecorder;
using AcWindows = Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Windows.Data;
using System.ComponentModel;
using Autodesk.AutoCAD.EditorInput;
using System.Windows;
namespace Autodesk.AutoCAD.MacroRecorderUi
{
    #region enum ENUMs

    /// <summary>
    /// This identifies the visual state of the overlay icon. 
    /// </summary>
    public enum RecordingMode 
    { 
        /// <summary>
        /// Overlay icon state for an AutoCAD state with no ongoing recording or playback.
        /// </summary>
		Idle, 

        /// <summary>
        /// Overlay icon state with an ongoing recording.
        /// </summary>
		Recording,

        /// <summary>
        /// Overlay icon state with an ongoing playback.
        /// </summary>
		Playback
	};

    /// <summary>
    /// The StateChangeEvent is thrown whenever the mouse clicks in the macro tree.
    /// It has a variety of types, that indicate how action recorder needs to
    /// update the viewport in response to the change.
    /// </summary>
    public enum StateChangeEvent 
    { 
        /// <summary>
        /// Total destruction and rebuild of the UI state.
        /// </summary>
        Reset = 1, 

        /// <summary>
        /// Change UI state between two independant non-combined states.
        /// I.e., the selection was switch from latest macro 
        /// to an older macro in the history browser.  Note that
        /// the states should remain independant of each other, 
        /// so switch should actually not be used.  It is only
        /// used for the "Remove last macro" button.
        /// </summary>
        Switch, 

        /// <summary>
        /// A node in the history browser was selected and we need
        /// to highlight the changes in the viewport.
        /// </summary>
        SelectedNodeChanged, 

        /// <summary>
        /// The user is in playback mode and can switch between the individual user input
        /// items with the combo boxes on the macro items.  This messages marks a change
        /// in the combo box selection.
        /// </summary>
        ComboBoxSelectionChanged, 

        /// <summary>
        /// The user is in playback mode and can switch between display on and off for
        /// a user input using the toggle buttons on the individual user input items.  
        /// This message marks a change in the user input display state.
        /// </summary>
        UserInputButtonChanged, 

        /// <summary>
        /// Placeholder for texture cleaning purposes.
        /// </summary>
        Null
    };

    #endregion //ENUMs

    #region UI

    /// <summary>
    /// The abstrac interface for the UI Nodes.
    /// </summary>
    public interface IUiNode : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Get/Set the node, Actual type depends on concrete nodes.
        /// </summary>
        IUiNode Parent { get; set; }

        /// <summary>
        /// Get the child collection of this node. 
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<IUiNode> Children { get; }

        /// <summary>
        /// Get/Set the node's item's label.
        /// </summary>
        string Label { get; set; }

		/// <summary>
		/// Get the description.
		/// </summary>
        string Description { get; }

		/// <summary>
		/// Get/Set the tooltip.
		/// </summary>
        string ExtendedToolTip { get; set; }

        /// <summary>
        /// Get/Set italic tooltip.
        /// </summary>
        string ItalicExtendedToolTip { get; set; }

        object Icon { get; }

        object OverlayIcon { get; }

        /// <summary>
        /// If icon paused.
        /// </summary>
        bool Paused { get; }

        /// <summary>
        /// Returns if node is expanded in the UI.
        /// </summary>
        bool Expanded { get; set; }

        /// <summary>
        /// Returns if the node is selected.
        /// </summary>
        bool Selected { get; set; }

        /// <summary>
        /// Returns the macro base node associated with this ui node.
        /// </summary>
        INode INode { get; }

        /// <summary>
        /// The context menu for various stages of the recorder.
        /// </summary>
        void PopulateContextMenu(ref System.Windows.Controls.ContextMenu contextMenu);

        /// <summary>
        /// CanInsertUserMessage
        /// </summary>
        bool CanInsertUserMessage { get; }

        /// <summary>
        /// CanRequestUserInput
        /// </summary>
        bool CanRequestUserInput { get; }
        
        /// <summary>
        /// CanInsertBasePoint
        /// </summary>
        bool CanInsertBasePoint { get; }

    }
    #endregion //UI

    #region ACTION RECORDER ENUMS
    /// <summary>
    /// The action macro name and type dialog return options.
    /// </summary>
    public enum ActionMacroDialogResult 
	{ 
		/// <summary>
		/// Record a new macro.
		/// </summary>
		RecordMacro, 
		
		/// <summary>
		/// Cancel the command.
		/// </summary>
		CancelMacro 
	}
    #endregion //ACTION RECORDER ENUMS

}
