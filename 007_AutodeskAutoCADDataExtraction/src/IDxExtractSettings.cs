/*
 * Contracts for configuring one extraction run. Enumerators walk the objects of one Database and
 * report the item types they yield. The drawing list holds the drawings by path or as open
 * Database objects. IDxExtractSettings gathers enumerators, drawings, output columns, property
 * extractors, flags, a row filter, a sort expression and a tracking table.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using System.Data;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DataExtraction
{
	public interface IDxDwgObjectEnumerator : System.Collections.IEnumerator
	{
		Database Database { get; set;}
		Type[] ItemTypes { get;}
	}

	public interface IDxDwgObjectEnumerators : System.Collections.IEnumerable
	{
		void Add(IDxDwgObjectEnumerator item);
		void Remove(IDxDwgObjectEnumerator item);
		int Count { get;}
		void Clear();
	}

	/// <summary>
	/// Keeps the object-based Add, Remove and Clear of IDxSet and adds typed overloads for file
	/// paths and Database objects.
	/// </summary>
	public interface IDxDrawingList : IDxSet
	{
		bool CurrentDwgOnly { get;set;}
		bool Add(string item);
		bool Add(Database item);
		bool Remove(string item);
		bool Remove(Database item);
	}

	/// <summary>
	/// The flags combine with OR: for example Nested | Xref gives 0x0003.
	/// </summary>
	[Flags]
	public enum ExtractFlags {
		None					= 0,
		Nested					= 0x0001,
		Xref					= 0x0002,
		XrefDependent		    = 0x0004,
		ModelSpaceOnly			= 0x0008,
		ExtractBlockOnly		= 0x0010,
	};

	public interface IDxExtractSettings {
		IDxDwgObjectEnumerators DwgObjectEnumerators { get;set;}
		IDxDrawingList Drawings { get;set;}
		IDxColumns Columns { get;set;}
		IDxPropertyExtractors Extractors { get;set;}
		ExtractFlags ExtractFlags { get;set;}
		IDxFilter RowFilter {get;set;}
		string SortExpression { get;set;}
		DataTable TrackingTable { get;set;}
	}
}
