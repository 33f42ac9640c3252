// Stand-in pieces of the CAD program's UI as part 001 calls them: help (topics by id, tooltips that
// ask their owner for content), the maker's tooltip, the task-dialog ids of the block properties
// table, value equality of result buffers, and script actions for grids (DataGridView and DataGrid
// cells, selections, header clicks and context menus), which a person does with the mouse.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Hosting;

namespace Autodesk.AutoCAD.Internal.Forms
{
	public partial class HelpProvider
	{
		/// <summary>Shows a named topic.</summary>
		public void InvokeHelp(string topic) { LastTopic = topic; Script.WriteLine("[help] " + topic); }

		/// <summary>Hovering the control asks NeedToolTip for its tooltip (for a grid, the column under the cursor is the item).</summary>
		public void SetToolTip(Control control)
		{
			control.MouseHover += (s, e) =>
			{
				object item = null;
				if (control is DataGridView g)
				{
					var p = g.PointToClient(Cursor.Position);
					var hit = g.HitTest(p.X, p.Y);
					if (hit.ColumnIndex >= 0) item = g.Columns[hit.ColumnIndex];
				}
				ToolTip.Ask(control, item, null);
			};
		}

		/// <summary>Hovering the tool strip item asks NeedToolTip, falling back to the item's text.</summary>
		public void SetToolTip(ToolStripItem item) => item.MouseHover += (s, e) => ToolTip.Ask(item, item, item.ToolTipText ?? item.Text);
	}
}

namespace Autodesk.Internal.Windows
{
	public partial class NeedToolTipEventArgs : EventArgs
	{
		public NeedToolTipEventArgs(object owner, object ownerItem) { Owner = owner; OwnerItem = ownerItem; }
		public object Owner { get; }
		public object OwnerItem { get; }
		public object Content { get; set; }
	}

	public partial class ControlToolTip
	{
		public event EventHandler<NeedToolTipEventArgs> NeedToolTip;

		/// <summary>Asks the handlers for the content of the owner's tooltip and shows it (or the fallback).</summary>
		internal void Ask(object owner, object item, object fallback)
		{
			var e = new NeedToolTipEventArgs(owner, item);
			NeedToolTip?.Invoke(this, e);
			Content = e.Content ?? fallback;
			if (Content != null) Show();
		}
	}

	/// <summary>The maker's tooltip window: keeps its content and whether it is shown.</summary>
	public partial class ToolTip
	{
		public object Content { get; set; }
		public bool IsOpen { get; private set; }
		public void Show() => IsOpen = true;
		public void Close() => IsOpen = false;
	}
}

namespace Autodesk.AutoCAD.Internal
{
	public static partial class AcadTaskDialogs
	{
		public const string AcAuthEnvironBTableInvalidCharacter = "AcAuthEnvironBTableInvalidCharacter";
		public const string AcAuthEnvironBTableOutofValueSet = "AcAuthEnvironBTableOutofValueSet";
		public const string AcAuthEnvironBTableNoErrorsFound = "AcAuthEnvironBTableNoErrorsFound";
		public const string AcAuthEnvironBTableAuditCellNotMatchConstant = "AcAuthEnvironBTableAuditCellNotMatchConstant";
		public const string AcAuthEnvironBTableAuditDunplicateRow = "AcAuthEnvironBTableAuditDunplicateRow";
		public const string AcAuthEnvironBTableAuditReferenceNotFound = "AcAuthEnvironBTableAuditReferenceNotFound";
		public const string AcAuthEnvironBTableAuditEmptyCell = "AcAuthEnvironBTableAuditEmptyCell";
		public const string AcAuthEnvironBTableAuditDefinitionNotMatch = "AcAuthEnvironBTableAuditDefinitionNotMatch";
		public const string AcAuthEnvironBTableAuditNotInValueSet = "AcAuthEnvironBTableAuditNotInValueSet";
		public const string AcAuthEnvironBTableAuditNotInValueSetAndReadOnly = "AcAuthEnvironBTableAuditNotInValueSetAndReadOnly";
		public const string AcAuthEnvironBTableAuditCellEvalError = "AcAuthEnvironBTableAuditCellEvalError";
		public const string AcAuthEnvironBTableErrorClosing = "AcAuthEnvironBTableErrorClosing";
		public const string AcAuthEnvironBTablePasteError = "AcAuthEnvironBTablePasteError";
		public const int AcAuthEnvironBTableAuditDunplicateRow_DeleteRowButon = 1001;
		public const int AcAuthEnvironBTableAuditDefinitionNotMatch_AddRowButon = 1002;
		public const int AcAuthEnvironBTableAuditNotInValueSet_UpdateValueButon = 1003;
		public const int AcAuthEnvironBTableErrorClosing_SaveTheBTableButon = 1004;
		public const int AcAuthEnvironBTablePasteError_ContinuePasteButon = 1005;
	}
}

namespace Autodesk.AutoCAD.DatabaseServices
{
	public partial class ResultBuffer
	{
		/// <summary>Equal when both hold the same type codes and values.</summary>
		public override bool Equals(object o) => o is ResultBuffer b && values.Count == b.values.Count
			&& values.Zip(b.values, (x, y) => x.TypeCode == y.TypeCode && Equals(x.Value, y.Value)).All(s => s);
		public override int GetHashCode() => values.Aggregate(17, (h, v) => h * 31 + v.TypeCode + (v.Value?.GetHashCode() ?? 0));
	}
}

namespace Hosting
{
	/// <summary>
	/// Script actions on grids while a dialog is open:
	///   GRID[R,C]=VALUE            sets a cell of a DataGrid, or picks the item of a DataGridView combo box cell (other cells: see DialogDriver)
	///   GRID[select R1,C1 R2,C2]   selects the cells (rows, in full-row mode) of that block of a DataGridView (R2,C2 optional); of a DataGrid, rows R1..R2
	///   GRID[header C]             clicks a column header of a DataGridView
	///   GRID[menu R,C]=ITEM        right-clicks the cell (R = -1: the column header) and picks the menu item by name or text
	/// </summary>
	public class GridActions : IExtensionApplication
	{
		public void Initialize() => DialogDriver.Setters.Add(Apply);
		public void Terminate() { }

		static int[] Numbers(string s) => s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
		static object Call(object target, string method, params object[] args)
			=> target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);

		static bool Apply(Control control, string index, string value)
		{
			if (index == null) return false;
			if (control is DataGridView g) return ViewAction(g, index, value);
			if (control is DataGrid d) return GridAction(d, index, value);
			return false;
		}

		static bool ViewAction(DataGridView g, string index, string value)
		{
			var cell = Numbers(index.Contains(" ") ? "0" : index);
			if (cell.Length == 2 && g[cell[1], cell[0]] is DataGridViewComboBoxCell)
			{
				// Mono sometimes opens no editor for a combo box cell (the first time, or when it already is the
				// current cell); then the cell is made current anew, and the item picked in the editor.
				for (int i = 0; i < 2 && !(g.EditingControl is ComboBox); i++)
				{
					g.CancelEdit();
					g.CurrentCell = null;
					g.CurrentCell = g[cell[1], cell[0]];
					g.BeginEdit(true);
				}
				if (g.EditingControl is ComboBox box) box.Text = value ?? "";
				g.EndEdit();
				return true;
			}
			if (index.StartsWith("select "))
			{
				var n = Numbers(index.Substring(7));
				int r2 = n.Length > 2 ? n[2] : n[0], c2 = n.Length > 3 ? n[3] : n[1];
				g.CurrentCell = g[n[1], n[0]];
				g.ClearSelection();
				for (int r = n[0]; r <= r2; r++)
					if (g.SelectionMode == DataGridViewSelectionMode.FullRowSelect) g.Rows[r].Selected = true;
					else for (int c = n[1]; c <= c2; c++) g[c, r].Selected = true;
				return true;
			}
			if (index.StartsWith("header "))
			{
				int c = Numbers(index.Substring(7))[0];
				Call(g, "OnColumnHeaderMouseClick", new DataGridViewCellMouseEventArgs(c, -1, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
				return true;
			}
			if (index.StartsWith("menu "))
			{
				var n = Numbers(index.Substring(5));
				var rect = g.GetCellDisplayRectangle(n[1], n[0], false);
				Cursor.Position = g.PointToScreen(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
				var menu = n[0] < 0 ? g.Columns[n[1]].HeaderCell.ContextMenuStrip ?? g.ContextMenuStrip
					: g[n[1], n[0]].ContextMenuStrip ?? g.Columns[n[1]].ContextMenuStrip ?? g.ContextMenuStrip;
				if (menu == null) throw new ArgumentException("no menu there");
				var e = new CancelEventArgs();
				Call(menu, "OnOpening", e);
				if (e.Cancel) throw new ArgumentException("the menu does not open there");
				var item = Find(menu.Items, value) ?? throw new ArgumentException("no menu item " + value);
				if (!item.Enabled) throw new ArgumentException("menu item " + value + " is disabled");
				item.PerformClick();
				return true;
			}
			return false;
		}

		static ToolStripItem Find(ToolStripItemCollection items, string name)
		{
			foreach (ToolStripItem i in items)
			{
				if (string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(i.Text?.Replace("&", ""), name, StringComparison.OrdinalIgnoreCase)) return i;
				if (i is ToolStripDropDownItem dd && Find(dd.DropDownItems, name) is ToolStripItem sub) return sub;
			}
			return null;
		}

		static bool GridAction(DataGrid d, string index, string value)
		{
			if (index.StartsWith("select "))
			{
				var n = Numbers(index.Substring(7));
				var rows = ((CurrencyManager)d.BindingContext[d.DataSource, d.DataMember]).Count;
				for (int r = 0; r < rows; r++) d.UnSelect(r);
				for (int r = n[0]; r <= (n.Length > 1 ? n[1] : n[0]); r++) d.Select(r);
				return true;
			}
			if (index.StartsWith("menu "))
			{
				var n = Numbers(index.Substring(5));
				var cell = d.GetCellBounds(Math.Max(n[0], 0), n[1]);
				var y = n[0] < 0 ? cell.Y - cell.Height / 2 : cell.Y + cell.Height / 2;
				Cursor.Position = d.PointToScreen(new Point(cell.X + cell.Width / 2, y));
				var menu = d.ContextMenu ?? throw new ArgumentException("no menu there");
				Call(menu, "OnPopup", EventArgs.Empty);
				var item = menu.MenuItems.Cast<MenuItem>().FirstOrDefault(i => string.Equals(i.Text.Replace("&", ""), value, StringComparison.OrdinalIgnoreCase))
					?? throw new ArgumentException("no menu item " + value);
				if (!item.Enabled) throw new ArgumentException("menu item " + value + " is disabled");
				item.PerformClick();
				return true;
			}
			var rc = Numbers(index);
			if (rc.Length != 2) return false;
			var style = d.TableStyles[0].GridColumnStyles[rc[1]];
			d.Focus();
			d.CurrentCell = new DataGridCell(rc[0], rc[1]);
			d.BeginEdit(style, rc[0]);
			if (style is DataGridTextBoxColumn t) t.TextBox.Text = value ?? "";
			d.EndEdit(style, rc[0], false);
			return true;
		}
	}
}

// A namespace that part 001 imports and takes nothing from (a namespace of another assembly is seen through its types).
namespace Autodesk.AutoCAD.Internal.Windows { static class Imported { } }
