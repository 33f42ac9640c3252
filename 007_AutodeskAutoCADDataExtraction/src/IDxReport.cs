/*
 * Column and report contracts for turning extracted raw data into a report table. Each IDxColumn2
 * carries a formula, a filter, current and original format info, a subtotal mode, flags and a
 * combine mode. IDxReport is an ordered list of these columns. It is filled from a raw DataTable
 * and builds the report from that table and the selected types and properties. The file also
 * defines the FormatInfo struct and the delegates for progress and error events.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using System.Data;

namespace Autodesk.AutoCAD.DataExtraction
{
	[Flags]
	public enum DxColumnFlags
	{
		/// <summary>
		/// None is 0x0001 rather than zero, so it is a bit of its own: (Flags &amp;
		/// DxColumnFlags.None) != 0 tests that bit and does not mean that no flag is set.
		/// </summary>
		None =          0x0001,
		Hidden =        0x0002,
		Formula =       0x0004,
		Count =         0x0008,
		InternalUse =   0x0010,
        ExternalLinkCol = 0x0020
	};

	/// <summary>
	/// A plain enumeration, not flags, so a column holds exactly one subtotal mode.
	/// </summary>
	public enum DxSubTotalMode
	{
		None = 0,
		Sum = 1,
		Average = 2,
		Max = 3,
		Min = 4
	};

	public enum DxCombineMode
	{
		Separate = 0x0000,
		Sum      = 0x0001
	};

	internal delegate void CombineModeChangedEventHandler(object sender, CombineModeChangedEventArgs e);
	internal delegate void CombineModeChangingEventHandler(object sender, CombineModeChangingEventArgs e);

    public interface IDxColumn2
	{
		string GlobalName { get; }
		string DisplayName { get; set;}
		string Formula {get; set;}
		string Filter {get; set;}
		FormatInfo FormatInfo {get;set;}
		FormatInfo OriginalFormatInfo {get;set;}
		DxSubTotalMode SubTotalMode {get;set;}
		DxColumnFlags Flags {get;set;}
		DxCombineMode CombineMode {get;set;}
	}	

    /// <summary>
    /// Because this inherits IList&lt;IDxColumn2&gt;, column order and index access come from the
    /// list itself; sorting, grouping and checksum are added on top.
    /// </summary>
    public interface IDxReport: IList<IDxColumn2>
	{
		string SortSpecification { get; set;}
		bool HasSubTotalRow { get;}
		void PopulateDxReport(DataTable rawTable);
		DataTable CreateReport(DataTable rawTable, List<IDxTypeDescriptor> selectedTypesAndProperties);

		DataTable RawReportData { get;}
		DataTable ReportTable { get;}
		bool GroupMatchingRows { get; set;}
		int Checksum {get;}
	}

	#region FormatInfo
	/// <summary>
	/// Marked Serializable so binary serialization can store it inside objects that hold it.
	/// </summary>
	[Serializable]
	public struct FormatInfo
	{
		public string Format;
		public DataType DataType;
		public UnitType UnitType;
	}

	#endregion

	public delegate void DxProgressHandler(object sender, DxProgressEventArgs ea);
    public delegate void DxErrorHandler(object sender, DxErrorEventArgs ea);
}
