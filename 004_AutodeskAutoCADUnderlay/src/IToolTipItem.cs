namespace Autodesk.AutoCAD.Underlay
{
  // Summary:
  //     An item of a ToolTipComboBox: its row height and the tooltip text shown for its row.
  public interface IToolTipItem
  {
    int Height { get; }
    string ToolTipText { get; }
  }
}
