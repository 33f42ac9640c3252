// Stand-in for the CAD program's lookup action (its table: flat text cells and column descriptors,
// and the static checks on such a table), the entity that shows a lookup action in the block
// editor, and the block properties table (columns, rows, sort, move, audit).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.Internal.DatabaseServices
{
	using Autodesk.AutoCAD.DatabaseServices;

	/// <summary>One column of a lookup table: the property (node id + connection name) it reads or sets.</summary>
	public partial class LookupColumnDescriptor
	{
		public uint ConnectableId { get; set; }
		public string ConnectionName { get; set; } = "";
		public DwgDataType PropertyType { get; set; }
		public DynamicBlockReferencePropertyUnitsType PropertyUnits { get; set; }
		public bool IsInvertible { get; set; }
		public bool IsOutputColumn { get; set; }
		public string UnmatchedValue { get; set; } = "";
		internal LookupColumnDescriptor Copy() => (LookupColumnDescriptor)MemberwiseClone();
	}

	public partial class LookupColumnDescriptorCollection : IEnumerable
	{
		readonly List<LookupColumnDescriptor> list = new List<LookupColumnDescriptor>();
		public void Add(LookupColumnDescriptor d) => list.Add(d);
		public int Count => list.Count;
		public LookupColumnDescriptor this[int i] => list[i];
		public IEnumerator GetEnumerator() => list.GetEnumerator();
	}

	/// <summary>A lookup action: a table whose input columns select the row that sets the output (lookup) columns.</summary>
	public partial class BlockLookupAction : DBObject
	{
		public string Name { get; set; } = "";
		List<string> cells = new List<string>();
		List<LookupColumnDescriptor> columns = new List<LookupColumnDescriptor>();

		public int NumberOfRows => columns.Count == 0 ? 0 : cells.Count / columns.Count;
		public int NumberOfInputColumns => columns.Count(c => !c.IsOutputColumn);
		public int NumberOfOutputColumns => columns.Count(c => c.IsOutputColumn);

		/// <summary>Copies of the cells (row by row, in column order) and of the column descriptors.</summary>
		public void GetLookupTable(ref Array flatCells, ref LookupColumnDescriptorCollection descriptors)
		{
			flatCells = cells.ToArray();
			descriptors = new LookupColumnDescriptorCollection();
			foreach (var c in columns) descriptors.Add(c.Copy());
		}

		public void SetLookupTable(Array flatCells, LookupColumnDescriptorCollection descriptors)
		{
			if (!writeEnabled) throw new AcException(ErrorStatus.NotOpenForWrite);
			if (descriptors.Count == 0 ? flatCells.Length != 0 : flatCells.Length % descriptors.Count != 0) throw new AcException(ErrorStatus.InvalidInput);
			cells = flatCells.Cast<object>().Select(c => Convert.ToString(c, CultureInfo.InvariantCulture) ?? "").ToList();
			columns = descriptors.Cast<LookupColumnDescriptor>().Select(d => d.Copy()).ToList();
		}

		static string Cell(Array table, int cols, int r, int c) => (Convert.ToString(table.GetValue(r * cols + c), CultureInfo.InvariantCulture) ?? "").Trim();
		static int Rows(Array table, LookupColumnDescriptorCollection cols) => cols.Count == 0 ? 0 : table.Length / cols.Count;

		/// <summary>True when two rows hold the same value in column col; failures = [row1, row2].</summary>
		public static bool DuplicateCellsInLookupColumn(Array table, LookupColumnDescriptorCollection cols, int col, out Array failures)
		{
			failures = new int[0];
			int n = Rows(table, cols);
			for (int a = 0; a < n; a++)
				for (int b = a + 1; b < n; b++)
					if (Cell(table, cols.Count, a, col).Length > 0 && Cell(table, cols.Count, a, col) == Cell(table, cols.Count, b, col)) { failures = new[] { a, b }; return true; }
			return false;
		}

		/// <summary>True when an input cell holds a range of more than one value; failures = [row, column].</summary>
		public static bool NonSingletonRangeInInputColumns(Array table, LookupColumnDescriptorCollection cols, out Array failures)
		{
			failures = new int[0];
			for (int r = 0; r < Rows(table, cols); r++)
				for (int c = 0; c < cols.Count; c++)
				{
					if (cols[c].IsOutputColumn) continue;
					var s = Cell(table, cols.Count, r, c);
					if (s.Length > 1 && (s[0] == '[' || s[0] == '('))
					{
						var b = s.Substring(1, s.Length - 2).Split(',');
						if (!(b.Length == 2 && b[0].Trim() == b[1].Trim() && s[0] == '[' && s[s.Length - 1] == ']')) { failures = new[] { r, c }; return true; }
					}
				}
			return false;
		}

		/// <summary>True when a cell of the given columns is empty; failures = [row, column].</summary>
		public static bool NullsInInputColumns(Array table, LookupColumnDescriptorCollection cols, out Array failures)
		{
			failures = new int[0];
			for (int r = 0; r < Rows(table, cols); r++)
				for (int c = 0; c < cols.Count; c++)
					if (Cell(table, cols.Count, r, c).Length == 0) { failures = new[] { r, c }; return true; }
			return false;
		}

		/// <summary>True when two rows hold the same values in every input column; failures = [row1, row2].</summary>
		public static bool DuplicateRowsOverInputColumns(Array table, LookupColumnDescriptorCollection cols, ref Array failures)
		{
			var inputs = Enumerable.Range(0, cols.Count).Where(c => !cols[c].IsOutputColumn).ToList();
			if (inputs.Count == 0) return false;
			int n = Rows(table, cols);
			for (int a = 0; a < n; a++)
				for (int b = a + 1; b < n; b++)
					if (inputs.All(c => Cell(table, cols.Count, a, c) == Cell(table, cols.Count, b, c))) { failures = new[] { a, b }; return true; }
			return false;
		}
	}

	/// <summary>The entity that stands for an action in the block editor; Element is the action.</summary>
	public partial class BlockLookupActionEntity : Entity
	{
		public ObjectId Element { get; set; }
	}

	/// <summary>One column of a block properties table: a property of a parameter, or an attribute definition (PropertyName null).</summary>
	public partial class BlockPropertiesTableColumn
	{
		ObjectId paramId;
		string propertyName;
		ResultBuffer unmatched = new ResultBuffer(new TypedValue((int)DxfCode.Invalid));
		bool editable = true;

		internal BlockPropertiesTableColumn() { }
		internal BlockPropertiesTableColumn(ObjectId paramId, string propertyName) { this.paramId = paramId; this.propertyName = propertyName; }
		internal ObjectId ParameterId => paramId;
		internal string PropertyName => propertyName;

		internal PropertyParameter Open() => paramId.Database?.Lookup(paramId.OldId) is DBObject o && !o.IsErased ? o.GetParameterInterface(propertyName, false) as PropertyParameter : null;
		/// <summary>The parameter view of the column's property (a new object each time); null when it is gone.</summary>
		public IParameter Parameter => Open();
		/// <summary>The property's current value in the block.</summary>
		public ResultBuffer DefaultValue => Open()?.Value ?? new ResultBuffer();
		public bool Editable { get => editable; set => editable = value; }
		/// <summary>Value used when no row matches; an empty buffer, or a first value of code Invalid, means the last value.</summary>
		public ResultBuffer UnmatchedValue { get => unmatched; set => unmatched = value ?? new ResultBuffer(); }
	}

	public partial class BlockPropertiesTableRow
	{
		List<ResultBuffer> cells = new List<ResultBuffer>();
		[NonSerialized] internal BlockPropertiesTable table;
		internal List<ResultBuffer> Cells => cells;

		public ResultBuffer this[int column]
		{
			get { while (cells.Count <= column) cells.Add(new ResultBuffer()); return cells[column]; }
			set { while (cells.Count <= column) cells.Add(new ResultBuffer()); cells[column] = value ?? new ResultBuffer(); }
		}
		public ResultBuffer this[BlockPropertiesTableColumn column]
		{
			get => this[table.columns.IndexOf(column)];
			set => this[table.columns.IndexOf(column)] = value;
		}
	}

	/// <summary>A table of rows of property values of a block; the block takes the values of the row chosen.</summary>
	public partial class BlockPropertiesTable : BlockParameter
	{
		internal List<BlockPropertiesTableColumn> columns = new List<BlockPropertiesTableColumn>();
		internal List<BlockPropertiesTableRow> rows = new List<BlockPropertiesTableRow>();
		public bool MustMatch { get; set; } = true;
		public int DefaultActiveRowIndex { get; set; }

		public ColumnCollection Columns => new ColumnCollection(this);
		public RowCollection Rows => new RowCollection(this);

		internal BlockPropertiesTableRow Row(int i) { var r = rows[i]; r.table = this; return r; }

		public partial class ColumnCollection
		{
			readonly BlockPropertiesTable t;
			internal ColumnCollection(BlockPropertiesTable t) { this.t = t; }
			public int Count => t.columns.Count;
			public BlockPropertiesTableColumn this[int i] => t.columns[i];
			public int GetIndex(BlockPropertiesTableColumn c) => t.columns.IndexOf(c);
			public bool ContainsColumn(ObjectId id, string propertyName) => t.columns.Any(c => c.ParameterId == id && c.PropertyName == propertyName);

			/// <summary>Adds a column for a parameter property (the first one for an empty name) or an attribute definition; its cells start empty.</summary>
			public BlockPropertiesTableColumn AddItem(ObjectId id, string propertyName)
			{
				var o = id.Database?.Lookup(id.OldId) ?? throw new AcException(ErrorStatus.NullObjectId);
				if (o is AttributeDefinition) propertyName = null;
				else propertyName = (o as BlockParameter)?.Property(propertyName)?.PropertyName ?? throw new AcException(ErrorStatus.InvalidInput, "no such property");
				var c = new BlockPropertiesTableColumn(id, propertyName) { Editable = !(o is AttributeDefinition a && a.Constant) };
				t.columns.Add(c);
				foreach (var r in t.rows) r[t.columns.Count - 1] = new ResultBuffer();
				return c;
			}

			public void Remove(BlockPropertiesTableColumn c)
			{
				int i = t.columns.IndexOf(c);
				if (i < 0) return;
				t.columns.RemoveAt(i);
				foreach (var r in t.rows) if (r.Cells.Count > i) r.Cells.RemoveAt(i);
			}

			/// <summary>Moves a column (and its cells) to a new index.</summary>
			public void Move(BlockPropertiesTableColumn c, int index)
			{
				int i = t.columns.IndexOf(c);
				t.columns.RemoveAt(i);
				t.columns.Insert(index, c);
				foreach (var r in t.rows)
				{
					var cell = r[i];
					r.Cells.RemoveAt(i);
					r.Cells.Insert(index, cell);
				}
			}
		}

		public partial class RowCollection
		{
			readonly BlockPropertiesTable t;
			internal RowCollection(BlockPropertiesTable t) { this.t = t; }
			public int Count => t.rows.Count;
			public BlockPropertiesTableRow this[int i] => t.Row(i);
			public int GetIndex(BlockPropertiesTableRow r) => t.rows.IndexOf(r);
			public BlockPropertiesTableRow AddItem() => AddAt(t.rows.Count);
			/// <summary>Inserts an empty row at the index.</summary>
			public BlockPropertiesTableRow AddAt(int index)
			{
				var r = new BlockPropertiesTableRow { table = t };
				for (int i = 0; i < t.columns.Count; i++) r[i] = new ResultBuffer();
				t.rows.Insert(index, r);
				return r;
			}
			public void Remove(int index) => t.rows.RemoveAt(index);
			public void Move(int from, int to)
			{
				var r = t.rows[from];
				t.rows.RemoveAt(from);
				t.rows.Insert(to, r);
			}
			/// <summary>Orders the rows by the values of a column (stable; empty cells first).</summary>
			public void Sort(BlockPropertiesTableColumn column, bool ascending)
			{
				int c = t.columns.IndexOf(column);
				var sorted = t.rows.Select((r, i) => (r, i)).OrderBy(x => x.r[c], Comparer<ResultBuffer>.Create(Compare)).ThenBy(x => x.i).Select(x => x.r).ToList();
				if (!ascending) sorted = t.rows.Select((r, i) => (r, i)).OrderByDescending(x => x.r[c], Comparer<ResultBuffer>.Create(Compare)).ThenBy(x => x.i).Select(x => x.r).ToList();
				t.rows = sorted;
			}
		}

		static int Compare(ResultBuffer x, ResultBuffer y)
		{
			object a = x.FirstOrDefault().Value, b = y.FirstOrDefault().Value;
			if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			if (a is string || b is string) return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.CurrentCulture);
			return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
		}

		static bool Empty(ResultBuffer b) => b == null || !b.Any() || b.First().Value == null;

		public enum AuditErrorType { OK, CellNotMatchConstant, DunplicateRow, ReferenceNotFound, EmptyCell, DefinitionNotMatch, NotInValueSet, OutofValueSet, CellEvalError }

		public partial class AuditError
		{
			public AuditErrorType Type { get; internal set; }
			public int ColumnIndex { get; internal set; } = -1;
			public int RowIndex { get; internal set; } = -1;
			public int[] RowIndices { get; internal set; } = new int[0];
		}

		/// <summary>
		/// The table's errors, most basic first: a column whose property is gone; an empty cell of a
		/// column without a default value; a value outside the value set; rows equal in every cell; and,
		/// when the block must match a row, no row holding the block's current values.
		/// </summary>
		public AuditError[] Audit()
		{
			var errors = new List<AuditError>();
			for (int c = 0; c < columns.Count; c++)
				if (columns[c].Open() == null) errors.Add(new AuditError { Type = AuditErrorType.ReferenceNotFound, ColumnIndex = c });
			for (int r = 0; r < rows.Count; r++)
				for (int c = 0; c < columns.Count; c++)
				{
					var p = columns[c].Open();
					if (p == null) continue;
					var cell = Row(r)[c];
					if (Empty(cell)) { if (Empty(p.Value)) errors.Add(new AuditError { Type = AuditErrorType.EmptyCell, ColumnIndex = c, RowIndex = r }); }
					else if (p.ValueSet != null && !p.ValueSet.ValueIsLegal(cell)) errors.Add(new AuditError { Type = AuditErrorType.NotInValueSet, ColumnIndex = c, RowIndex = r });
				}
			var done = new HashSet<int>();
			for (int r = 0; r < rows.Count; r++)
			{
				if (done.Contains(r)) continue;
				var same = Enumerable.Range(r, rows.Count - r).Where(o => Enumerable.Range(0, columns.Count).All(c => Row(o)[c].Equals(Row(r)[c]))).ToArray();
				if (same.Length > 1) { errors.Add(new AuditError { Type = AuditErrorType.DunplicateRow, RowIndex = r, RowIndices = same }); done.UnionWith(same); }
			}
			if (MustMatch && columns.Count > 0 && !rows.Any(row => Enumerable.Range(0, columns.Count).All(c => { row.table = this; var cell = row[c]; return Empty(cell) || cell.Equals(columns[c].DefaultValue); })))
				errors.Add(new AuditError { Type = AuditErrorType.DefinitionNotMatch });
			return errors.ToArray();
		}
	}
}
