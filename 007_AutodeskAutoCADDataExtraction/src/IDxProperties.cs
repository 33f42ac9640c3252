/*
 * Contracts for reading property values from drawing objects. An IDxPropertyExtractor has a name
 * and an input type; it is given a DBObject through InitExtract, lists property names, returns
 * IDxProperty objects, and is closed with DoneExtract. IDxPropertyExtractors holds extractors by
 * name and returns the properties of one DBObject, either all of them or only those named. Each
 * IDxProperty can produce a new output column.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
	[Flags]
	public enum PropertyFlags
	{
		None = 0x0000,
		UIEnabled = 0x00001,
		Extract = 0x0000002,
		Selected = 0x00000004,
		Visible = 0x00000008,
		ReportOnly = 0x00000010,  
		/// <summary>
		/// The float-kind bits sit above the state bits, so one value can carry both: Extract |
		/// FloatTypeAngle = 0x202.
		/// </summary>
		FloatTypeDistance =    0x000100,
		FloatTypeAngle =       0x000200,
		FloatTypeScaleFactor = 0x000400
	};

	

	public interface IDxProperty
	{
		string Name {get; set; }
		string DisplayName {get; set;}
		IDxPropertyExtractor Extractor {get;}
		Type DeclaringType {get;}
		object Value { get;}
		IDxColumn NewColumn();
	}

	public interface IDxPropertyDescriptor
	{
		string GlobalName { get;}
		string DisplayName { get; set;}
		Type PropertyType { get;}
		PropertyDescriptor PropertyDescriptor { get;}
		string Category { get;}
		object GetValue(object obj);
	}

	public interface IDxPropertyExtractor
	{
		string Name { get;}
		Type InputType { get;}
		bool InitExtract(DBObject obj);
		string[] GetDxPropertyNames();
		IDxProperty GetDxProperty(string propname);
		void DoneExtract();
	}

	public interface IDxPropertyExtractors 
		: System.Collections.IEnumerable
	{
		IDxProperty[] GetDxProperties(DBObject dbobj);
		/// <summary>
		/// This overload takes the names of the wanted properties; the other overload takes only
		/// the object.
		/// </summary>
		IDxProperty[] GetDxProperties(DBObject dbobj, string[] propnames);
		void Add(IDxPropertyExtractor extractor);
		void Remove(IDxPropertyExtractor extractor);
		void Remove(string name);
		bool Contains(IDxPropertyExtractor extractor);
		bool Contains(string name);
		IDxPropertyExtractor this[string name] { get; set;}
		int Count { get; }
		void Clear();
	}
}
