/*
 * Defines an output column that is tied to a named extractor and a declaring type, with its own
 * property flags, an optional value filter and an optional formatter. Also defines a collection of
 * such columns that can be looked up and removed by name, or inserted at an index.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Autodesk.AutoCAD.DataExtraction
{
	public interface IDxColumn
	{
		string DisplayName { get; set;}
		string DisplayNameAlias {get; set;}
		string ColumnName { get; }
		string ExtractorName { get; }
		Type DeclaringType { get; }
		PropertyFlags Flags { get; set;}
		IDxFilter ValueFilter {get; set;}
		IDxValueFormatter ValueFormatter {get; set;}
	}

	public interface IDxColumns: System.Collections.IEnumerable
	{
		void Insert(int index, IDxColumn column);
		void Add(IDxColumn col);
		void Remove(IDxColumn col);
		void Remove(string name);
		bool Contains(IDxColumn col);
		bool Contains(string name);
		/// <summary>
		/// The name indexer works alongside Insert and Add, so a column can be replaced or looked
		/// up without knowing its position.
		/// </summary>
		IDxColumn this[string name] { get; set;}
		int Count { get; }
		void Clear();
	}
}
