using System.Collections;
using System.Collections.Generic;
using System.Data;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.DataExtraction
{
	/// <summary>
	/// IDxDrawingDataExtractor discovers the types and properties in drawings and
	/// gets their extracted data in a DataTable.
	/// </summary>
	public interface IDxDrawingDataExtractor
	{
		IDxDrawingDataExtractorSettings Settings{ get; set;}
		event DxProgressHandler OnProgress;
		event DxErrorHandler OnError;

		/// <returns>true if the user wants to continue, false if the user
		/// wants to stop.</returns>
		bool DiscoverTypesAndProperties(string rootdir);

		/// <returns>true if the user wants to continue, false if the user
		/// wants to stop.</returns>
		bool ExtractData(string rootdir);
		List<IDxTypeDescriptor> DiscoveredTypesAndProperties { get; }
		DataTable ExtractedData { get; }
	}

	public interface IDxDrawingDataExtractorSettings
	{
		IDxFileList DrawingList { get; set;}
		List<Handle> SelectedObjects { get; set;}
		Hashtable BlockToImageMap { get;}
		List<IDxTypeDescriptor> SelectedTypesAndProperties { get; set;}
		void SetSelectedTypesAndProperties(
			List<IDxTypeDescriptor> discoveredTypesAndProps,
			List<string> selectedTypeNames,
			List<string> selectedPropertyNames);
		ExtractFlags ExtractFlags { get; set;}
	}

}
