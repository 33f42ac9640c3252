// Stand-in for the CAD program's table entity: rows and columns of cell texts, optionally linked to a data
// link; updating the link has the link's adapter fill the data, which then replaces the table's cells.
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum DataType { Unknown = 0, Long = 1, Double = 2, String = 4, Date = 8, Point = 16, ObjectId = 64, General = 512 }
	public enum UnitType { Unitless = 0, Distance = 1, Angle = 2, Area = 4, Volume = 8, Currency = 16, Percentage = 32, AngleNotTransformed = 65536 }

	/// <summary>Marks a property's values with the kind of unit they are in.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public partial class UnitTypeAttribute : Attribute
	{
		public UnitTypeAttribute(UnitType unitType) { UnitType = unitType; }
		public UnitType UnitType { get; }
	}

	public partial class Table : Entity
	{
		int numRows = 1, numColumns = 1;
		List<string> cells = new List<string> { "" };
		ObjectId dataLink;
		[NonSerialized] bool suppressRegenerate;
		public Point3d Position { get; set; }

		public RowsCollection Rows => new RowsCollection(this);
		public ColumnsCollection Columns => new ColumnsCollection(this);
		public CellRange Cells => new CellRange(this);
		protected override IEnumerable<Point3d> ExtentPoints() => new[] { Position };

		/// <summary>The data links of the table's cells.</summary>
		public ObjectIdCollection GetDataLink() => dataLink.IsNull ? new ObjectIdCollection() : new ObjectIdCollection(new[] { dataLink });
		public void SuppressRegenerateTable(bool suppress) => suppressRegenerate = suppress;

		/// <summary>Links the whole table (its cell range from row, column) to a data link.</summary>
		public void SetDataLink(int row, int column, ObjectId dataLinkId, bool update)
		{
			CheckWrite();
			dataLink = dataLinkId;
			if (update) Cells[row, column].UpdateDataLink(UpdateDirection.SourceToData, UpdateOption.None);
		}

		internal void CheckWrite() { if (!IsWriteEnabled) throw new AcException(ErrorStatus.NotOpenForWrite); }
		internal ObjectId LinkId => dataLink;
		internal string GetText(int row, int column) => cells[Index(row, column)];
		internal void SetText(int row, int column, string text) { CheckWrite(); cells[Index(row, column)] = text ?? ""; }
		int Index(int row, int column)
		{
			if (row < 0 || row >= numRows || column < 0 || column >= numColumns) throw new AcException(ErrorStatus.InvalidIndex);
			return row * numColumns + column;
		}

		public void SetSize(int rows, int columns) { CheckWrite(); Resize(rows, columns); }
		void Resize(int rows, int columns)
		{
			if (rows < 1 || columns < 1) throw new AcException(ErrorStatus.InvalidInput);
			var old = cells; int oldRows = numRows, oldColumns = numColumns;
			numRows = rows; numColumns = columns;
			cells = new List<string>(new string[rows * columns]);
			for (int r = 0; r < rows; r++)
				for (int c = 0; c < columns; c++)
					cells[r * columns + c] = r < oldRows && c < oldColumns ? old[r * oldColumns + c] : "";
		}

		/// <summary>Replaces the cells with the linked data.</summary>
		internal void SetContent(TableContent content)
		{
			Resize(Math.Max(1, content.NumberOfRows), Math.Max(1, content.NumberOfColumns));
			for (int r = 0; r < content.NumberOfRows; r++)
				for (int c = 0; c < content.NumberOfColumns; c++)
					cells[r * numColumns + c] = Convert.ToString(content.GetValue(r, c), CultureInfo.InvariantCulture) ?? "";
		}

		public partial class RowsCollection
		{
			readonly Table t;
			internal RowsCollection(Table t) { this.t = t; }
			public int Count => t.numRows;
		}

		public partial class ColumnsCollection
		{
			readonly Table t;
			internal ColumnsCollection(Table t) { this.t = t; }
			public int Count => t.numColumns;
		}
	}

	public partial class CellRange
	{
		readonly Table table;
		internal CellRange(Table table) { this.table = table; }
		public Cell this[int row, int column] => new Cell(table, row, column);
	}

	/// <summary>One cell of a table.</summary>
	public partial class Cell
	{
		readonly Table table;
		readonly int row, column;
		internal Cell(Table table, int row, int column)
		{
			if (row < 0 || row >= table.Rows.Count || column < 0 || column >= table.Columns.Count) throw new AcException(ErrorStatus.InvalidIndex);
			this.table = table; this.row = row; this.column = column;
		}
		public string TextString { get => table.GetText(row, column); set => table.SetText(row, column, value); }
		public object Value { get => TextString; set => TextString = Convert.ToString(value, CultureInfo.InvariantCulture); }
		/// <summary>The whole table is one linked range when it has a data link.</summary>
		public bool? IsLinked => !table.LinkId.IsNull;
		public ObjectId DataLink => table.LinkId;

		/// <summary>Has the data link's adapter read its source and puts the data into the table's cells.</summary>
		public void UpdateDataLink(UpdateDirection direction, UpdateOption option)
		{
			table.CheckWrite();
			if (table.LinkId.IsNull) throw new AcException(ErrorStatus.NotApplicable, "the cell is not linked");
			var link = (DataLink)table.LinkId.GetObject(OpenMode.ForRead);
			table.SetContent(link.GetContent(direction, option));
		}
	}
}
