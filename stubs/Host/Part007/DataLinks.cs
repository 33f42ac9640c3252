// Stand-in for the CAD program's data links: links to outside data (an adapter id and a connection string)
// kept in the drawing, the registry of data adapter providers that plug-ins fill, and the linked data
// (TableContent) that an adapter fills and the host copies into a table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum UpdateDirection { SourceToData = 1, DataToSource = 2 }
	[Flags] public enum UpdateOption { None = 0 }
	public enum UpdateAction { DoNothing = 0, UpdateData = 1 }
	public enum PathOption { AbsolutePath = 1, RelativePath = 2, NoPath = 3, PathAndFile = 4 }
	[Flags] public enum DataLinkGetSourceContext { None = 0, OrignalPath = 1, Etransmit = 2, FileDependency = 4 }

	public abstract partial class DataAdapterProvider
	{
		public abstract DataAdapter GetDataAdapter(string adapterId);
	}

	/// <summary>Reads (and writes) the data of the links with its adapter id.</summary>
	public abstract partial class DataAdapter
	{
		public abstract string DataAdapterId { get; }
		public abstract string Description { get; }
		public abstract string Name { get; }
		public abstract bool IsValid(DataLink dataLink);
		public abstract LinkedData CreateDataObject(DataLink dataLink);
		public abstract void Update(DataLink dataLink, LinkedData data, UpdateDirection direction, UpdateOption option);
		public abstract ArrayList GetSourceFiles(DataLink dataLink, DataLinkGetSourceContext context);
		public abstract void RepathSourceFiles(DataLink dataLink, string basePath, PathOption option);
		public abstract void SourceFileModified(DataLink dataLink, string modifiedFile, out UpdateAction action);
	}

	/// <summary>The registered adapter providers; the adapter of an id is the first that a provider gives.</summary>
	public static partial class DataAdapterManager
	{
		static readonly List<DataAdapterProvider> providers = new List<DataAdapterProvider>();
		public static void RegisterAdapterProvider(DataAdapterProvider provider) { if (!providers.Contains(provider)) providers.Add(provider); }
		public static void UnregisterAdapterProvider(DataAdapterProvider provider) => providers.Remove(provider);
		public static DataAdapter GetDataAdapter(string adapterId)
			=> providers.ToList().Select(p => p.GetDataAdapter(adapterId)).FirstOrDefault(a => a != null);
	}

	public partial class LinkedData : RXObject { }

	/// <summary>Rows and columns of values, as an adapter delivers them.</summary>
	public partial class TableContent : LinkedData
	{
		readonly List<List<object>> rows = new List<List<object>>();
		int columns;
		public int NumberOfRows => rows.Count;
		public int NumberOfColumns => columns;
		public void AppendRow(int count) { for (int i = 0; i < count; i++) rows.Add(Enumerable.Repeat<object>(null, columns).ToList()); }
		public void AppendColumn(int count) { columns += count; foreach (var r in rows) r.AddRange(Enumerable.Repeat<object>(null, count)); }
		public void DeleteRow(int start, int count) => rows.RemoveRange(Check(start, count, rows.Count), count);
		public void DeleteColumn(int start, int count) { Check(start, count, columns); foreach (var r in rows) r.RemoveRange(start, count); columns -= count; }
		public void SetValue(int row, int column, object value) { Check(row, 1, rows.Count); Check(column, 1, columns); rows[row][column] = value; }
		public object GetValue(int row, int column) { Check(row, 1, rows.Count); Check(column, 1, columns); return rows[row][column]; }
		static int Check(int start, int count, int size)
		{
			if (start < 0 || count < 0 || start + count > size) throw new AcException(ErrorStatus.InvalidIndex);
			return start;
		}
	}

	/// <summary>A link to outside data: the adapter that reads it and where the data is (the connection string).</summary>
	public partial class DataLink : DBObject
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string DataAdapterId { get; set; }
		public string ConnectionString { get; set; }
		/// <summary>The link's adapter is registered and finds the data.</summary>
		public bool IsValid => Adapter?.IsValid(this) ?? false;
		DataAdapter Adapter => DataAdapterManager.GetDataAdapter(DataAdapterId);
		DataAdapter RequireAdapter => Adapter ?? throw new AcException(ErrorStatus.DataLinkNotFound, "no data adapter " + DataAdapterId);
		/// <summary>The files the link's data comes from, as the adapter names them.</summary>
		public ArrayList GetSourceFiles(DataLinkGetSourceContext context) => RequireAdapter.GetSourceFiles(this, context);
		/// <summary>Points the link at its data in another folder, as the adapter does it.</summary>
		public void RepathSourceFiles(string basePath, PathOption option) => RequireAdapter.RepathSourceFiles(this, basePath, option);
		/// <summary>Has the adapter fill new linked data from the source.</summary>
		internal TableContent GetContent(UpdateDirection direction, UpdateOption option)
		{
			var adapter = RequireAdapter;
			var content = adapter.CreateDataObject(this) as TableContent ?? throw new AcException(ErrorStatus.DataLinkOtherError);
			adapter.Update(this, content, direction, option);
			return content;
		}
	}

	public partial class DataAdapterSourceFilesException : AcException
	{
		public DataAdapterSourceFilesException(ErrorStatus status, ArrayList sourceFiles) : base(status) { SourceFiles = sourceFiles; }
		public ArrayList SourceFiles { get; }
	}

	/// <summary>The drawing's data links, kept in the named-object dictionary ACAD_DATALINK by name.</summary>
	public partial class DataLinkManager
	{
		const string DictionaryName = "ACAD_DATALINK";
		readonly Database db;
		internal DataLinkManager(Database db) { this.db = db; }
		public ObjectId AddDataLink(DataLink dataLink)
		{
			var nod = (DBDictionary)db.Lookup(db.NamedObjectsDictionaryId.OldId);
			DBDictionary dict;
			if (nod.Contains(DictionaryName)) dict = (DBDictionary)db.Lookup(nod.GetAt(DictionaryName).OldId);
			else { dict = new DBDictionary(); nod.SetAt(DictionaryName, dict); }
			if (string.IsNullOrEmpty(dataLink.Name)) throw new AcException(ErrorStatus.InvalidInput);
			if (dict.Contains(dataLink.Name)) throw new AcException(ErrorStatus.DuplicateKey);
			return dict.SetAt(dataLink.Name, dataLink);
		}
		public ObjectIdCollection GetDataLinks()
		{
			var nod = (DBDictionary)db.Lookup(db.NamedObjectsDictionaryId.OldId);
			if (!nod.Contains(DictionaryName)) return new ObjectIdCollection();
			return new ObjectIdCollection(((DBDictionary)db.Lookup(nod.GetAt(DictionaryName).OldId)).Select(e => e.Value).ToArray());
		}
	}

	public partial class Database
	{
		public DataLinkManager DataLinkManager => new DataLinkManager(this);
	}
}
