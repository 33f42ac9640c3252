#pragma warning disable 1591

namespace Autodesk.AutoCAD.LayerTools
{
    partial class SetByLayer_Settings_Dialog
    {
        #region Windows Form Designer generated code

        private System.Windows.Forms.GroupBox GroupBox;
        private System.Windows.Forms.CheckBox ToggleCtrl_Linetype;
        private System.Windows.Forms.CheckBox ToggleCtrl_Color;
        private System.Windows.Forms.CheckBox ToggleCtrl_PlotStyle;
        private System.Windows.Forms.CheckBox ToggleCtrl_Material;
        private System.Windows.Forms.CheckBox ToggleCtrl_Lineweight;
        private System.Windows.Forms.CheckBox ToggleCtrl_Transparency;

        #endregion
    }
}
#pragma warning restore 1591
