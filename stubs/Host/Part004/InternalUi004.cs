// Stand-in for the CAD program's internal helpers and controls that part 004 (underlays) uses: image
// conversion and name matching, the attach utilities for images, xrefs and point clouds (they record what
// they were asked and print it), the host's file dialog (reads a path from the script), task-dialog ids,
// resource strings, cursor badges, the search box, the extended list view, help ids and the tooltip.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Hosting;

namespace Autodesk.AutoCAD.GraphicsInterface
{
	/// <summary>An image in the host's pixel format: the stand-in keeps the bitmap.</summary>
	public partial class ImageBGRA32
	{
		public ImageBGRA32(Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
	}
}

namespace Autodesk.AutoCAD.Internal
{
	public static partial class Utils
	{
		public static GraphicsInterface.ImageBGRA32 ConvertBitmapToAcGiImageBGRA32Ex(Bitmap bitmap) => new GraphicsInterface.ImageBGRA32(bitmap);

		/// <summary>Compares names with runs of digits by their value ("L2" before "L10"), else by text, ignoring case.</summary>
		public static int LayerNameCompareNatural(string a, string b)
		{
			var x = Regex.Split(a ?? "", @"(\d+)"); var y = Regex.Split(b ?? "", @"(\d+)");
			for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
			{
				int c = i % 2 == 1 ? decimal.Parse(x[i]).CompareTo(decimal.Parse(y[i])) : string.Compare(x[i], y[i], StringComparison.OrdinalIgnoreCase);
				if (c != 0) return c;
			}
			return x.Length.CompareTo(y.Length);
		}

		/// <summary>Wild-card match: * any run, ? one character, # a digit, @ a letter, . not alphanumeric,
		/// ~ at the start negates, [..] a set, commas separate alternatives, ` escapes.</summary>
		public static bool WcMatchEx(string text, string pattern, bool ignoreCase)
		{
			foreach (var alt in pattern.Split(','))
			{
				bool negate = alt.StartsWith("~");
				var p = negate ? alt.Substring(1) : alt;
				var rx = new System.Text.StringBuilder("^");
				for (int i = 0; i < p.Length; i++)
				{
					char c = p[i];
					if (c == '`' && i + 1 < p.Length) rx.Append(Regex.Escape(p[++i].ToString()));
					else if (c == '*') rx.Append(".*");
					else if (c == '?') rx.Append('.');
					else if (c == '#') rx.Append("[0-9]");
					else if (c == '@') rx.Append("[A-Za-z]");
					else if (c == '.') rx.Append("[^A-Za-z0-9]");
					else if (c == '[') { int j = p.IndexOf(']', i); if (j < 0) rx.Append("\\["); else { rx.Append('[').Append(p.Substring(i + 1, j - i - 1).Replace("~", "^")).Append(']'); i = j; } }
					else rx.Append(Regex.Escape(c.ToString()));
				}
				rx.Append('$');
				bool m = Regex.IsMatch(text ?? "", rx.ToString(), ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
				if (m != negate) return true;
			}
			return false;
		}
	}

	/// <summary>The host's attach utilities: checks files for real; the attach, clip and adjust services of
	/// images, xrefs, viewports and point clouds record what they were asked (Calls) and print it.</summary>
	public static partial class AttachUtil
	{
		public static readonly List<string> Calls = new List<string>();
		static void Record(string call) { Calls.Add(call); Script.WriteLine("[AttachUtil] " + call); }

		public static void LoadISM() { }
		public static bool IsPCAttachAllowed() => true;
		public static string GetImageFileExtensions() => "bmp;jpg;jpeg;png;tif;tiff;gif";

		/// <summary>The host's file dialog: prints its caption and filter, reads a path (several separated by |) from
		/// the script and gives it as a full path. Enter or *cancel* is Cancel (null). The filter index stays as the caller set it.</summary>
		public static string[] GetOpenFilesResult(PromptOpenFileOptions options, string[] initialExtensions)
		{
			var answer = Script.Ask("[file dialog " + options.DialogCaption + "] " + options.Filter + "\nFile name: ");
			if (string.IsNullOrEmpty(answer)) return null;
			return answer.Split('|').Select(f => Path.GetFullPath(f.Trim().Trim('"'))).ToArray();
		}

		/// <summary>True for a readable file that starts like a BMP, JPEG, PNG, GIF or TIFF image.</summary>
		public static bool CheckImageFile(string file)
		{
			try
			{
				var b = new byte[4];
				using (var s = File.OpenRead(file)) if (s.Read(b, 0, 4) < 4) return false;
				return (b[0] == 'B' && b[1] == 'M') || (b[0] == 0xFF && b[1] == 0xD8) || (b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
					|| (b[0] == 'G' && b[1] == 'I' && b[2] == 'F') || (b[0] == 'I' && b[1] == 'I' && b[2] == 42) || (b[0] == 'M' && b[1] == 'M' && b[3] == 42);
			}
			catch (Exception) { return false; }
		}

		/// <summary>True when the file reads as a drawing of the stand-in.</summary>
		public static bool CheckDwgFile(string file)
		{
			try { using (var db = new Database(false, true)) db.ReadDwgFile(file, FileShare.Read, false, null); return true; }
			catch (Exception) { return false; }
		}

		public static void ImageAttach(string file) => Record("ImageAttach " + file);
		public static void PointCloudAttach(string file) => Record("PointCloudAttach " + file);
		public static void XAttach(string[] files) => Record("XAttach " + string.Join(" ", files));
		public static void ImageClip(ObjectId id) => Record("ImageClip " + id.Handle);
		public static void ImageAdjust(ObjectId[] ids) => Record("ImageAdjust " + string.Join(" ", ids.Select(i => i.Handle.ToString())));
		public static void XClip() => Record("XClip " + Implied());
		public static void VPClip() => Record("VPClip " + Implied());
		/// <summary>The pick-first set these services act on; they use it up.</summary>
		static string Implied()
		{
			var ed = ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
			var r = ed.SelectImplied();
			ed.SetImpliedSelection((ObjectId[])null);
			return r.Status == PromptStatus.OK ? string.Join(" ", r.Value.GetObjectIds().Select(i => i.Handle.ToString())) : "";
		}
	}

	public static partial class AcadTaskDialogs
	{
		public const string StandardFileNotFound = "StandardFileNotFound";
		public const string AcUnderlayInvalidFile = "AcUnderlayInvalidFile";
	}

	/// <summary>The host's own string table (texts of the stand-in).</summary>
	public static partial class UnmanagedResource
	{
		public static IntPtr AcadResourceHandle => new IntPtr(1);
		static readonly Dictionary<int, string> strings = new Dictionary<int, string>
		{
			{ 25728, "The file is protected and cannot be opened without its password." },
			{ 25726, "Remove the protection and attach the file again." },
		};
		public static string LoadString(IntPtr module, int id) => strings.TryGetValue(id, out var s) ? s : "";
	}

	/// <summary>Cursor badges shown during a drag: the stand-in keeps the list of badges shown.</summary>
	public partial class CursorBadgeUtilities
	{
		public static readonly List<GraphicsInterface.ImageBGRA32> Shown = new List<GraphicsInterface.ImageBGRA32>();
		public void AddSupplementalCursorImage(GraphicsInterface.ImageBGRA32 image, int priority) => Shown.Add(image);
		public void RemoveSupplementalCursorImage(GraphicsInterface.ImageBGRA32 image) => Shown.Remove(image);
	}

	/// <summary>The host's quick-filter box: a text box with a hint (Notification) and a default text.</summary>
	public partial class SearchBox : TextBox
	{
		public string Notification { get; set; }
		public string DefaultText { get; set; }
		public bool IsEditEmpty => Text.Length == 0;
		public void ClearEditor() => Text = "";
	}
}

namespace Autodesk.AutoCAD.Internal.Forms
{
	public partial class HelpProvider
	{
		public const string HIDOK = "HIDOK", HIDCANCEL = "HIDCANCEL", HIDHELP = "HIDHELP";
		readonly Dictionary<object, string> ids = new Dictionary<object, string>();
		public string HelpPrefix { get; set; }
		/// <summary>Remembers the help id of a control or column.</summary>
		public void Add(object item, string helpId) => ids[item] = helpId;
		public Autodesk.Internal.Windows.ControlToolTip ToolTip { get; } = new Autodesk.Internal.Windows.ControlToolTip();
	}

	/// <summary>The host's list view: sorting settings and the header geometry.</summary>
	public partial class ExListView : ListView
	{
		public bool DoubleClickActivation { get; set; }
		public ContextMenuStrip HeaderContextMenu { get; set; }
		public int LastRightClickedColumn { get; set; } = -1;
		public int SortColumn { get; set; } = -1;
		public bool SortOnColumnClick { get; set; }
		/// <summary>The header cell of a column, from the column widths and the font height.</summary>
		public bool GetColumnHeaderRect(int index, ref Rectangle rect)
		{
			if (index < 0 || index >= Columns.Count) return false;
			int x = 0;
			for (int i = 0; i < index; i++) x += Columns[i].Width;
			rect = new Rectangle(x, 0, Columns[index].Width, Font.Height + 8);
			return true;
		}
	}

	public partial class ExColumnHeader : ColumnHeader
	{
		public bool AllowCellEdit { get; set; }
	}
}

namespace Autodesk.Internal.Windows
{
	/// <summary>The host's tooltip: keeps its content and whether it is shown.</summary>
	public partial class ControlToolTip
	{
		public object Content { get; set; }
		public bool IsOpen { get; private set; }
		public Control Owner { get; private set; }
		public void SetToolTipForChildItems(Control control) => Owner = control;
		public void Show() => IsOpen = true;
		public void Close(bool immediately) => IsOpen = false;
	}
}
