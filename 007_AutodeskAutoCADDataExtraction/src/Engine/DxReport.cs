/*
 * Turns the raw extracted rows into the table that is shown or written. CreateReport keeps the raw
 * table and fills an empty column list from it. It looks up each property's type in the selected
 * type descriptors, then builds the visible columns, converts every raw row, merges identical rows
 * when asked, and sorts last. RawReportData, ReportTable and Checksum read what the last
 * CreateReport call left behind; before any call they give null, null and 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>
  /// The report of an extraction: its columns (one a selected property), their order and captions,
  /// the sort order, and whether identical rows are merged into one with a count.
  /// </summary>
  public class DxReport : List<IDxColumn2>, IDxReport
  {
    /// <summary>
    /// Added after every property column, so index i in the row loop still pairs report.Columns[i]
    /// with columns[i].
    /// </summary>
    internal const string CountColumnName = "AcDxCount";
    private DataTable m_raw;
    private DataTable m_report;

    public DxReport()
    {
      SortSpecification = "";
    }

    public string SortSpecification { get; set; }
    public bool GroupMatchingRows { get; set; }
    public bool HasSubTotalRow
    {
      // True when any column asks for a subtotal; a report with no columns gives false.
      get { return Exists(c => c.SubTotalMode != DxSubTotalMode.None); }
    }
    public DataTable RawReportData { get { return m_raw; } }
    public DataTable ReportTable { get { return m_report; } }

    /// <summary>A hash of the report as it stands: columns and cell texts.</summary>
    public int Checksum
    {
      get
      {
        if (m_report == null)
          return 0;
        // The hash depends on order: swapping two rows or two columns changes it. With one column
        // "A" and no rows it is 17*31 + "A".GetHashCode(), wrapping silently on overflow.
        int hash = 17;
        foreach (DataColumn c in m_report.Columns)
          hash = hash * 31 + c.ColumnName.GetHashCode();
        foreach (DataRow r in m_report.Rows)
          foreach (object v in r.ItemArray)
            hash = hash * 31 + v.ToString().GetHashCode();
        return hash;
      }
    }

    /// <summary>Adds a column for every raw column the report does not have yet.</summary>
    public void PopulateDxReport(DataTable rawTable)
    {
      foreach (DataColumn c in rawTable.Columns)
      {
        // Matches on GlobalName, so calling this twice adds no duplicate columns.
        if (!Exists(col => col.GlobalName == c.ColumnName))
        {
          DxColumn2 col = new DxColumn2();
          col.GlobalName = c.ColumnName;
          col.DisplayName = c.Caption;
          Add(col);
        }
      }
    }

    /// <summary>
    /// Lays the raw data out as the report: the visible columns in their order, captions from the
    /// display names, values of the properties' types, rows merged (Count column) and sorted on request.
    /// </summary>
    public DataTable CreateReport(DataTable rawTable, List<IDxTypeDescriptor> selectedTypesAndProperties)
    {
      m_raw = rawTable;
      // Only an empty column list is filled, so an existing layout does not pick up raw columns
      // added later.
      if (Count == 0)
        PopulateDxReport(rawTable);

      Dictionary<string, Type> types = new Dictionary<string, Type>();
      // When two selected types share a property global name, the first type's PropertyType is the
      // one used.
      foreach (IDxTypeDescriptor td in selectedTypesAndProperties)
        foreach (IDxPropertyDescriptor pd in td.Properties)
          if (!types.ContainsKey(pd.GlobalName))
            types[pd.GlobalName] = pd.PropertyType;

      DataTable report = new DataTable("Report");
      List<IDxColumn2> columns = new List<IDxColumn2>();
      foreach (IDxColumn2 col in this)
      {
        // Hidden columns, and columns whose property is missing from the raw data, leave no column
        // in the report.
        if ((col.Flags & DxColumnFlags.Hidden) == DxColumnFlags.Hidden || !rawTable.Columns.Contains(col.GlobalName))
          continue;
        Type t;
        // Unknown types and types outside the simple set fall back to string, so a property of a
        // struct type shows its text form.
        if (!types.TryGetValue(col.GlobalName, out t) || !IsSimpleType(t))
          t = typeof(string);
        DataColumn dc = report.Columns.Add(col.GlobalName, t);
        dc.Caption = String.IsNullOrEmpty(col.DisplayName) ? rawTable.Columns[col.GlobalName].Caption : col.DisplayName;
        columns.Add(col);
      }

      Dictionary<string, DataRow> groups = new Dictionary<string, DataRow>();
      if (GroupMatchingRows)
        report.Columns.Add(CountColumnName, typeof(int)).Caption = "Count";
      foreach (DataRow raw in rawTable.Rows)
      {
        DataRow row = report.NewRow();
        for (int i = 0; i < columns.Count; i++)
          row[i] = ToColumnType(raw[columns[i].GlobalName], report.Columns[i].DataType);
        if (GroupMatchingRows)
        {
          string key = String.Join("\u0001", Array.ConvertAll(row.ItemArray, v => v.ToString()));
          DataRow found;
          if (groups.TryGetValue(key, out found))
          {
            // Three identical raw rows end as one row with Count 3; the later copies are never
            // added.
            found[CountColumnName] = (int)found[CountColumnName] + 1;
            continue;
          }
          row[CountColumnName] = 1;
          groups[key] = row;
        }
        report.Rows.Add(row);
      }

      if (!String.IsNullOrEmpty(SortSpecification))
      {
        DataView view = new DataView(report);
        view.Sort = SortSpecification;
        // ToTable makes a new table, so m_report holds the sorted copy. The sort string names
        // columns by global name, as in "Layer ASC".
        report = view.ToTable("Report");
      }
      m_report = report;
      return report;
    }

    private static bool IsSimpleType(Type t)
    {
      return t == typeof(string) || t == typeof(DateTime) || t == typeof(bool) ||
        t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(double) || t == typeof(float);
    }

    private static object ToColumnType(object value, Type t)
    {
      if (value == null || value is DBNull)
        return DBNull.Value;
      if (t == typeof(string))
        return Convert.ToString(value, CultureInfo.InvariantCulture);
      try
      {
        // A value that cannot convert, such as "abc" for an int column, becomes DBNull instead of
        // stopping the report.
        return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
      }
      catch (InvalidCastException)
      {
        return DBNull.Value;
      }
      catch (FormatException)
      {
        return DBNull.Value;
      }
    }
  }
}
