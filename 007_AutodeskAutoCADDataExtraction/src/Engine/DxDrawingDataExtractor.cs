using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>What to extract: the drawings, the object types with their properties, the extraction flags.</summary>
  public class DxDrawingDataExtractorSettings : IDxDrawingDataExtractorSettings
  {
    public DxDrawingDataExtractorSettings()
    {
      DrawingList = new DxFileList();
      SelectedObjects = new List<Handle>();
      BlockToImageMap = new Hashtable();
      SelectedTypesAndProperties = new List<IDxTypeDescriptor>();
    }

    public IDxFileList DrawingList { get; set; }
    public List<Handle> SelectedObjects { get; set; }
    public Hashtable BlockToImageMap { get; private set; }
    public List<IDxTypeDescriptor> SelectedTypesAndProperties { get; set; }
    public ExtractFlags ExtractFlags { get; set; }

    /// <summary>Selects the named types of the discovered ones, each with only the named properties.</summary>
    public void SetSelectedTypesAndProperties(List<IDxTypeDescriptor> discoveredTypesAndProps,
      List<string> selectedTypeNames, List<string> selectedPropertyNames)
    {
      List<IDxTypeDescriptor> selected = new List<IDxTypeDescriptor>();
      foreach (IDxTypeDescriptor td in discoveredTypesAndProps)
      {
        if (selectedTypeNames.Contains(td.GlobalName))
          selected.Add(td.CreateCopy(selectedPropertyNames));
      }
      SelectedTypesAndProperties = selected;
    }
  }

  /// <summary>
  /// Reads the listed drawings (the open document's database when the drawing is open, else a side
  /// database read from the file) and collects the selected properties of the objects of the selected types.
  /// </summary>
  public class DxDrawingDataExtractor : IDxDrawingDataExtractor
  {
    private static bool m_descriptorsRegistered;
    private List<IDxTypeDescriptor> m_discovered = new List<IDxTypeDescriptor>();
    private DataTable m_data;

    public DxDrawingDataExtractor()
    {
      Settings = new DxDrawingDataExtractorSettings();
    }

    public IDxDrawingDataExtractorSettings Settings { get; set; }
    public event DxProgressHandler OnProgress;
    public event DxErrorHandler OnError;
    public List<IDxTypeDescriptor> DiscoveredTypesAndProperties { get { return m_discovered; } }
    public DataTable ExtractedData { get { return m_data; } }

    /// <summary>Registers the part's own properties with the host's type manager, once.</summary>
    internal static void RegisterPropertyDescriptors()
    {
      if (m_descriptorsRegistered)
        return;
      EntityHyperlinkPropertyDescriptor.Init();
      ObjectTypeGlobalNamePropertyDescriptor.Init();
      ObjectTypeNamePropertyDescriptor.Init();
      BlockAttributePropertyProvider.Init();
      MLeaderBlockAttributePropertyProvider.Init();
      DynamicBlockPropertyProvider.Init();
      DwgNamePropertyDescriptor.Init();
      DwgLocationPropertyDescriptor.Init();
      DwgSizePropertyDescriptor.Init();
      DwgCreatedPropertyDescriptor.Init();
      DwgModifiedPropertyDescriptor.Init();
      DwgAccessedPropertyDescriptor.Init();
      DwgTitlePropertyDescriptor.Init();
      DwgSubjectPropertyDescriptor.Init();
      DwgAuthorPropertyDescriptor.Init();
      DwgKeywordsPropertyDescriptor.Init();
      DwgCommentsPropertyDescriptor.Init();
      DwgHyperlinkBasePropertyDescriptor.Init();
      DwgLastSavedByPropertyDescriptor.Init();
      DwgRevisionNumberPropertyDescriptor.Init();
      DwgTotalEditingTimePropertyDescriptor.Init();
      m_descriptorsRegistered = true;
    }

    /// <summary>Finds every object type in the drawings with the properties its objects have.</summary>
    public bool DiscoverTypesAndProperties(string rootdir)
    {
      RegisterPropertyDescriptors();
      Dictionary<string, DxTypeDescriptor> found = new Dictionary<string, DxTypeDescriptor>();
      bool go = ForEachDrawing(rootdir, delegate (DatabaseWrapper dbw)
      {
        dbw.VisitEntities(delegate (Entity ent)
        {
          string key = DxTypeDescriptor.GetObjectKey(ent);
          if (!found.ContainsKey(key))
            found[key] = DxTypeDescriptor.ForObject(ent);
        });
        foreach (DxTypeDescriptor td in found.Values)
          td.AddProperties(dbw);
      });
      m_discovered = new List<IDxTypeDescriptor>(found.Values);
      return go;
    }

    /// <summary>
    /// Extracts the data: one row an object of a selected type, one column a selected property
    /// (column name = the property's global name, caption = its display name).
    /// </summary>
    public bool ExtractData(string rootdir)
    {
      RegisterPropertyDescriptors();
      DataTable data = new DataTable("ExtractedData");
      Dictionary<string, IDxTypeDescriptor> types = new Dictionary<string, IDxTypeDescriptor>();
      foreach (IDxTypeDescriptor td in Settings.SelectedTypesAndProperties)
      {
        types[td.GlobalName] = td;
        foreach (IDxPropertyDescriptor pd in td.Properties)
        {
          if (!data.Columns.Contains(pd.GlobalName))
            data.Columns.Add(pd.GlobalName, typeof(object)).Caption = pd.DisplayName;
        }
      }

      bool go = ForEachDrawing(rootdir, delegate (DatabaseWrapper dbw)
      {
        dbw.VisitEntities(delegate (Entity ent)
        {
          IDxTypeDescriptor td;
          if (!types.TryGetValue(DxTypeDescriptor.GetObjectKey(ent), out td))
            return;
          DataRow row = data.NewRow();
          foreach (IDxPropertyDescriptor pd in td.Properties)
            row[pd.GlobalName] = pd.GetValue(ent) ?? DBNull.Value;
          data.Rows.Add(row);
        });
      });
      m_data = data;
      return go;
    }

    private bool ModelSpaceOnly
    {
      get { return (Settings.ExtractFlags & ExtractFlags.ModelSpaceOnly) == ExtractFlags.ModelSpaceOnly; }
    }

    /// <summary>Opens each listed drawing in turn; false when an error handler asked to stop.</summary>
    private bool ForEachDrawing(string rootdir, Action<DatabaseWrapper> action)
    {
      List<IDxFileReference> files = Settings.DrawingList.GetAllFiles(rootdir);
      for (int i = 0; i < files.Count; i++)
      {
        string filename = files[i].Resolve(rootdir);
        if (OnProgress != null)
          OnProgress(this, new DxProgressEventArgs(filename, i, files.Count));
        if (!File.Exists(filename))
        {
          if (ReportError(filename, "file not found"))
            return false;
          continue;
        }
        DatabaseWrapper dbw = null;
        try
        {
          dbw = new DatabaseWrapper(filename);
          if (dbw.ErrorStatus != Runtime.ErrorStatus.OK)
          {
            if (ReportError(filename, dbw.ErrorStatus.ToString()))
              return false;
            continue;
          }
          dbw.ModelSpaceOnly = ModelSpaceOnly;
          action(dbw);
        }
        catch (System.Exception ex)
        {
          if (ReportError(filename, ex.Message))
            return false;
        }
        finally
        {
          if (dbw != null)
            dbw.Dispose();
        }
      }
      return true;
    }

    // Raises OnError; true when a handler cancels the extraction.
    private bool ReportError(string filename, string message)
    {
      DxErrorEventArgs ea = new DxErrorEventArgs(filename, message);
      if (OnError != null)
        OnError(this, ea);
      return ea.Cancel;
    }
  }
}
