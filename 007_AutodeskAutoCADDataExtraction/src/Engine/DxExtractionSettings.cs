/*
 * Loads and saves the settings of one data extraction as tab-separated lines, and holds the
 * extractor, report and output settings those lines fill. FromFile records the file's full name,
 * write time and size, then parses the lines with Read, which hands Output entries to ReadOutput
 * and drawing entries to FileRef. After that it asks the drawing list for all its files.
 * UpdateDxeContent then aligns the report columns and the wizard's selection lists with the
 * selected properties. Save writes the entries back in the order Read needs: each Folder before
 * its Selected and Unselected lines, each Type before its Property lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>
  /// The settings of one data extraction, as kept in a .dxe file.
  /// The file is plain UTF-8 text, one entry a line, fields separated by tabs:
  /// <code>
  /// DXE	1.0
  /// File	drawing path (absolute or relative to the .dxe folder)	last write time (UTC, round-trip format)
  /// Folder	folder path	wildcard pattern	include subfolders (0/1)	using wildcard (0/1)	live folder (0/1)
  /// Selected	path	time       (a chosen file of the last Folder)
  /// Unselected	path	time     (a file left out of the last Folder)
  /// Xref	path	time
  /// Flags	ExtractFlags
  /// Type	global type name (class full name, or Block:name)	display name
  /// Property	global property name	display name	value type	category   (of the last Type)
  /// Column	global property name	display name	DxColumnFlags   (report column, in order)
  /// Sort	sort specification
  /// Group	0/1
  /// Output	key	value   (OuputFlags, FileName, FileOutputType, UsePropertyNameAsColumnHeader, TableStyleName, ...)
  /// </code>
  /// Lines starting with '#' and empty lines are ignored. A malformed file throws InvalidDataException.
  /// </summary>
  public class DxExtractionSettings : IDxExtractionSettings
  {
    /// <summary>
    /// Save always writes this version into the header and UpdateDxeContent adopts it, but Read
    /// keeps whatever version the header states.
    /// </summary>
    public static readonly Version CurrentVersion = new Version(1, 0);

    private string m_filename = "";
    private Version m_version = CurrentVersion;
    /// <summary>
    /// Write time (UTC) and length of the .dxe as FromFile found them. Settings built in code keep
    /// the default values.
    /// </summary>
    private DateTime m_timestamp;
    private long m_filesize;
    /// <summary>
    /// The extractor's settings hold the drawing list and the selected types and properties that
    /// Read fills and Save writes.
    /// </summary>
    private DxDrawingDataExtractor m_extractor = new DxDrawingDataExtractor();
    private WizardSettings m_wizard = new WizardSettings();

    public DxExtractionSettings()
    {
      Report = new DxReport();
      OutputSettings = new DxOutputSettings();
    }

    public string Filename { get { return m_filename; } }
    public Version Version { get { return m_version; } }
    public DateTime Timestamp { get { return m_timestamp; } }
    public long Filesize { get { return m_filesize; } }
    public IDxDrawingDataExtractor DrawingDataExtractor { get { return m_extractor; } }
    public IDxReport Report { get; set; }
    public IDxOutputSettings OutputSettings { get; set; }
    public WizardSettings WizardSettings { get { return m_wizard; } }

    /// <summary>Reads a .dxe file; the matching drawings of a live folder join its selected files.</summary>
    public static IDxExtractionSettings FromFile(string filename)
    {
      FileInfo fi = new FileInfo(filename);
      DxExtractionSettings es = new DxExtractionSettings();
      // The full name is stored before Read runs, so Read's error messages can name the file.
      es.m_filename = fi.FullName;
      es.m_timestamp = fi.LastWriteTimeUtc;
      es.m_filesize = fi.Length;
      // The lines are read as UTF-8.
      es.Read(File.ReadAllLines(fi.FullName, Encoding.UTF8));
      // This runs after Read, so every folder and its Selected and Unselected entries are already
      // in the list.
      es.m_extractor.Settings.DrawingList.GetAllFiles(fi.FullName);
      return es;
    }

    /// <summary>Brings settings read from an older file up to date: a report column for every selected
    /// property, none for a property no longer selected, and the wizard's selection lists.</summary>
    public void UpdateDxeContent()
    {
      IDxDrawingDataExtractorSettings s = m_extractor.Settings;
      // props holds each property's global name once. A property shared by several types therefore
      // gets one wizard entry and one report column.
      HashSet<string> props = new HashSet<string>();
      m_wizard.SelectedTypeNames = new List<string>();
      m_wizard.SelectedPropertyNames = new List<string>();
      foreach (IDxTypeDescriptor td in s.SelectedTypesAndProperties)
      {
        m_wizard.SelectedTypeNames.Add(td.GlobalName);
        foreach (IDxPropertyDescriptor pd in td.Properties)
        {
          // HashSet.Add returns false for a name already seen, so that repeat is skipped.
          if (!props.Add(pd.GlobalName))
            continue;
          m_wizard.SelectedPropertyNames.Add(pd.GlobalName);
          bool present = false;
          // Linear search of the report for a column with the same global name. A missing column
          // is appended at the end with the property's display name, and its flags are not set.
          foreach (IDxColumn2 col in Report)
            present |= col.GlobalName == pd.GlobalName;
          if (!present)
          {
            DxColumn2 col = new DxColumn2();
            col.GlobalName = pd.GlobalName;
            col.DisplayName = pd.DisplayName;
            Report.Add(col);
          }
        }
      }
      // Walks backwards so that RemoveAt does not shift columns not yet visited. A column flagged
      // Count is always kept, and any other column whose name is not a selected property is
      // removed. Example: with columns A, B and C, where C has the Count flag and only A is still
      // selected, A and C remain.
      for (int i = Report.Count - 1; i >= 0; i--)
      {
        if ((Report[i].Flags & DxColumnFlags.Count) != DxColumnFlags.Count && !props.Contains(Report[i].GlobalName))
          Report.RemoveAt(i);
      }
      m_version = CurrentVersion;
    }

    /// <summary>Writes the settings to a .dxe file.</summary>
    public void Save(string filename)
    {
      List<string> lines = new List<string>();
      // The header goes first, because Read rejects a file whose first entry is not DXE.
      lines.Add(Line("DXE", CurrentVersion.ToString()));
      IDxDrawingDataExtractorSettings s = m_extractor.Settings;
      foreach (IDxFileReference f in s.DrawingList.Files)
        lines.Add(FileLine("File", f));
      foreach (IDxFolder folder in s.DrawingList.Folders)
      {
        // A null wildcard is written as an empty field, so every Folder line has the six fields
        // that Read indexes up to f[5].
        lines.Add(Line("Folder", PathOf(folder.Folder), folder.WildcardPattern ?? "", Bit(folder.IncludeSubFolders),
          Bit(folder.UsingWildcard), Bit(folder.LiveFolder)));
        // Selected and Unselected lines follow their Folder line because Read attaches them to the
        // most recent Folder.
        foreach (IDxFileReference f in folder.SelectedFiles)
          lines.Add(FileLine("Selected", f));
        foreach (IDxFileReference f in folder.UnSelectedFiles)
          lines.Add(FileLine("Unselected", f));
      }
      foreach (IDxFileReference f in s.DrawingList.XrefFiles)
        lines.Add(FileLine("Xref", f));
      // Enum names written by ToString are turned back into values by Enum.Parse in Read.
      lines.Add(Line("Flags", s.ExtractFlags.ToString()));
      foreach (IDxTypeDescriptor td in s.SelectedTypesAndProperties)
      {
        lines.Add(Line("Type", td.GlobalName, td.DisplayName ?? ""));
        foreach (IDxPropertyDescriptor pd in td.Properties)
          lines.Add(Line("Property", pd.GlobalName, pd.DisplayName ?? "", pd.PropertyType.FullName, pd.Category ?? ""));
      }
      foreach (IDxColumn2 col in Report)
        lines.Add(Line("Column", col.GlobalName, col.DisplayName ?? "", col.Flags.ToString()));
      // A Sort line is written only when there is a specification, so Read leaves the sort at its
      // default otherwise.
      if (!String.IsNullOrEmpty(Report.SortSpecification))
        lines.Add(Line("Sort", Report.SortSpecification));
      lines.Add(Line("Group", Bit(Report.GroupMatchingRows)));
      IDxOutputSettings o = OutputSettings;
      // Each key written here must be a case in ReadOutput, which throws on any key it does not
      // know.
      lines.Add(Line("Output", "OuputFlags", o.OuputFlags.ToString()));
      lines.Add(Line("Output", "FileName", o.FileName ?? ""));
      lines.Add(Line("Output", "FileOutputType", o.FileOutputType.ToString()));
      lines.Add(Line("Output", "UsePropertyNameAsColumnHeader", Bit(o.UsePropertyNameAsColumnHeader)));
      lines.Add(Line("Output", "ManuallySetupTable", Bit(o.ManuallySetupTable)));
      lines.Add(Line("Output", "TableStyleName", o.TableStyleName ?? ""));
      lines.Add(Line("Output", "TableTitle", o.TableTitle ?? ""));
      lines.Add(Line("Output", "TitleCellStyle", o.TitleCellStyle ?? ""));
      lines.Add(Line("Output", "HeaderCellStyle", o.HeaderCellStyle ?? ""));
      lines.Add(Line("Output", "DataCellStyle", o.DataCellStyle ?? ""));
      // UTF-8 without a byte order mark. Filename changes only after the write succeeds.
      File.WriteAllLines(filename, lines.ToArray(), new UTF8Encoding(false));
      m_filename = Path.GetFullPath(filename);
    }

    private void Read(string[] lines)
    {
      IDxDrawingDataExtractorSettings s = m_extractor.Settings;
      DxFolder folder = null;
      IDxTypeDescriptor type = null;
      // Set by the first entry that is not blank and not a comment. That entry must be the DXE
      // header.
      bool header = false;
      for (int n = 0; n < lines.Length; n++)
      {
        // A '#' counts as a comment only in the first column. Whitespace before it makes the line
        // an entry.
        if (lines[n].Trim().Length == 0 || lines[n].StartsWith("#"))
          continue;
        // Split keeps empty fields. For example, "Type", a tab, a name and a trailing tab give
        // three fields, the last one empty.
        string[] f = lines[n].Split('\t');
        try
        {
          if (!header)
          {
            // A header without a version field fails on f[1], and the catch below turns that into
            // an error with the line number.
            if (f[0] != "DXE")
              throw new InvalidDataException("not a data extraction file");
            m_version = new Version(f[1]);
            header = true;
            continue;
          }
          switch (f[0])
          {
            case "File": s.DrawingList.AddFile(FileRef(f)); break;
            case "Xref": s.DrawingList.AddXrefFile(FileRef(f)); break;
            case "Folder":
              // A folder has no time of its own, so it gets DateTime.MinValue.
              folder = new DxFolder(new DxFileReference(f[1], DateTime.MinValue));
              folder.WildcardPattern = f[2];
              folder.IncludeSubFolders = f[3] == "1";
              folder.UsingWildcard = f[4] == "1";
              folder.LiveFolder = f[5] == "1";
              s.DrawingList.AddFolder(folder);
              break;
            // A Selected or Unselected line before any Folder has no folder to attach to, and
            // throws NullReferenceException, which is reported as a line error.
            case "Selected": folder.SelectedFiles.Add(FileRef(f)); break;
            case "Unselected": folder.UnSelectedFiles.Add(FileRef(f)); break;
            case "Flags": s.ExtractFlags = (ExtractFlags)Enum.Parse(typeof(ExtractFlags), f[1]); break;
            case "Type":
              // A missing display name is passed as null.
              type = DxTypeDescriptor.FromGlobalName(f[1], f.Length > 2 ? f[2] : null);
              if (type == null)
                throw new InvalidDataException("unknown object type " + f[1]);
              s.SelectedTypesAndProperties.Add(type);
              break;
            case "Property":
              Type t = f.Length > 3 ? Type.GetType(f[3], false) : null;
              // A Property line before any Type dereferences a null type and is reported as a line
              // error. A missing value type becomes null.
              type.AddProperty(new DxPropertyDescriptor(f[1], f.Length > 2 ? f[2] : null, t, f.Length > 4 ? f[4] : null));
              break;
            case "Column":
              DxColumn2 col = new DxColumn2();
              col.GlobalName = f[1];
              // When no display name is given, the column shows its global name.
              col.DisplayName = f.Length > 2 ? f[2] : f[1];
              if (f.Length > 3)
                col.Flags = (DxColumnFlags)Enum.Parse(typeof(DxColumnFlags), f[3]);
              Report.Add(col);
              break;
            case "Sort": Report.SortSpecification = f[1]; break;
            case "Group": Report.GroupMatchingRows = f[1] == "1"; break;
            case "Output": ReadOutput(f[1], f[2]); break;
            default: throw new InvalidDataException("unknown entry " + f[0]);
          }
        }
        catch (SystemException ex) when (ex is IndexOutOfRangeException || ex is NullReferenceException ||
          ex is ArgumentException || ex is FormatException || ex is OverflowException)
        {
          throw new InvalidDataException(String.Format("{0}, line {1}: {2}", m_filename, n + 1, ex.Message));
        }
      }
      // A file of only blank and comment lines has no header, so it is rejected here.
      if (!header)
        throw new InvalidDataException(m_filename + ": not a data extraction file");
    }

    private void ReadOutput(string key, string value)
    {
      IDxOutputSettings o = OutputSettings;
      switch (key)
      {
        // Enum.Parse throws ArgumentException for an unknown name, and Read turns that into a line
        // error.
        case "OuputFlags": o.OuputFlags = (DxOuputFlags)Enum.Parse(typeof(DxOuputFlags), value); break;
        case "FileName": o.FileName = value; break;
        case "FileOutputType": o.FileOutputType = (AdoOutput.OutputType)Enum.Parse(typeof(AdoOutput.OutputType), value); break;
        case "UsePropertyNameAsColumnHeader": o.UsePropertyNameAsColumnHeader = value == "1"; break;
        case "ManuallySetupTable": o.ManuallySetupTable = value == "1"; break;
        case "TableStyleName": o.TableStyleName = value; break;
        case "TableTitle": o.TableTitle = value; break;
        case "TitleCellStyle": o.TitleCellStyle = value; break;
        case "HeaderCellStyle": o.HeaderCellStyle = value; break;
        case "DataCellStyle": o.DataCellStyle = value; break;
        default: throw new InvalidDataException("unknown output setting " + key);
      }
    }

    private static DxFileReference FileRef(string[] f)
    {
      // A missing or empty time field gives DateTime.MinValue. RoundtripKind reads the trailing Z
      // of Save's "o" format as UTC, so ToUniversalTime leaves that value unchanged. A time
      // without an offset stays Unspecified, and ToUniversalTime treats it as local time.
      DateTime t = f.Length > 2 && f[2].Length > 0
        ? DateTime.Parse(f[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
        : DateTime.MinValue;
      return new DxFileReference(f[1], t.ToUniversalTime());
    }

    private static string FileLine(string kind, IDxFileReference f)
    {
      // The time is written in UTC with the round-trip "o" format, which FileRef parses back.
      return Line(kind, PathOf(f), f.LastWriteTime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
    }

    private static string PathOf(IDxFileReference f)
    {
      // A DxFileReference keeps its path as written, which may be relative. Any other reference is
      // resolved against an empty root.
      DxFileReference r = f as DxFileReference;
      return r != null ? r.Path : f.Resolve("");
    }

    /// <summary>
    /// Matches Read's == "1" tests, where any other field value reads as false.
    /// </summary>
    private static string Bit(bool b) { return b ? "1" : "0"; }

    /// <summary>
    /// Joining with tabs is the inverse of Read's Split on tab.
    /// </summary>
    private static string Line(params string[] fields) { return String.Join("\t", fields); }
  }
}
