using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.Internal.Forms;

namespace Autodesk.AutoCAD.Underlay
{
  // Summary:
  //     Provides a custom ListView for the underlay layers dialog.
  internal class LayerListView : ExListView
  {
    /// <summary>
    /// A negative value marks the header height as not yet measured.
    /// </summary>
    private int _height = -1;
    private bool b_IsDragging;

    // Summary:
    //     Constructs a LayerListView, initializing member variables to default values.
    public LayerListView()
    {
    }

    // The header height.
    public int HeaderHeight
    {
      get
      {
        // Measured once and cached; later column changes are not picked up.
        if (_height < 0)  // Cache it when first queried.
        {
          // With no columns the cached height stays 0.
          _height = 0;
          if (Columns.Count > 0)
          {
            _height = GetColumnHeaderRect(0).Height;
          }
        }
        return _height;
      }
    }

    // Summary:
    //     Retrieves the size and location of the specified column header.
    //
    // Parameters:
    //   index:
    //     The column index.
    //
    // Returns:
    //     The System.Drawing.Rectangle that contains the size and location of the specified
    //     column header.
    public Rectangle GetColumnHeaderRect(int index)
    {
      Rectangle rect = new Rectangle();
      if (GetColumnHeaderRect(index, ref rect))
      {
        return rect;
      }
      // An empty rectangle when the base lookup fails, so callers never see a partly filled one.
      return new Rectangle();
    }

    /// <summary>Raises the <see cref="E:System.Windows.Forms.Control.MouseDown"/> event.</summary>
    /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data. </param>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        b_IsDragging = true;
      }
      base.OnMouseDown(e);
    }

    /// <summary>Raises the <see cref="E:System.Windows.Forms.Control.MouseUp"/> event.</summary>
    /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data. </param>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        b_IsDragging = false;
      }
      base.OnMouseUp(e);
    }

    /// <summary>Raises the <see cref="E:System.Windows.Forms.ListView.ItemCheck"/> event.</summary>
    /// <param name="ice">An <see cref="T:System.Windows.Forms.ItemCheckEventArgs"/> that contains the event data. </param>
    protected override void OnItemCheck(ItemCheckEventArgs ice)
    {
      // While the left button is held, any check change is cancelled by restoring the current
      // value, so a drag across check boxes does not toggle them.
      if (b_IsDragging)
      {
        ice.NewValue = ice.CurrentValue;
      }
      else
      {
        base.OnItemCheck(ice);
      }
    }
  }
}
