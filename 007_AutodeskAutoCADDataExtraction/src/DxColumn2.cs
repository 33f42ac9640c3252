/*
 * Holds the definition of one extraction column: global and display names, formula text, filter,
 * current and original format, flags, subtotal mode and combine mode. Most members are plain
 * properties. The exception is CombineMode, whose setter raises a cancelable CombineModeChanging
 * event before the change and CombineModeChanged after it, using the two event-argument classes at
 * the top. The column serializes itself through ISerializable under fixed keys, and on reading it
 * falls back to defaults if OriginalFormatInfo or combineMode cannot be read.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using DBDataType = Autodesk.AutoCAD.DatabaseServices.DataType;

namespace Autodesk.AutoCAD.DataExtraction
{
  #region Event Arg Classes
  /// <summary>
  /// Carries the mode before and after a CombineMode change; the changing variant below adds
  /// Cancel.
  /// </summary>
  class CombineModeChangedEventArgs : EventArgs
  {
    private DxCombineMode m_oldMode;
    private DxCombineMode m_newMode;

    public CombineModeChangedEventArgs(DxCombineMode oldMode, DxCombineMode newMode)
    {
      m_newMode = newMode;
      m_oldMode = oldMode;
    }
    public DxCombineMode OldMode { get { return m_oldMode; } }
    public DxCombineMode NewMode { get { return m_newMode; } }
  }

  class CombineModeChangingEventArgs : CombineModeChangedEventArgs
  {
    private bool m_bCancel;
    public CombineModeChangingEventArgs(DxCombineMode oldMode, DxCombineMode newMode)
      : base(oldMode, newMode)
    {
      m_bCancel = false;
    }
    /// <summary>
    /// Handlers set this to true to veto the change; the setter checks it only after every
    /// CombineModeChanging handler has run.
    /// </summary>
    public bool Cancel { get { return m_bCancel; } set { m_bCancel = value; } }
  }
  #endregion

  [Serializable()]
  public class DxColumn2 : IDxColumn2, ISerializable
  {
    private string m_strGlobalName;
    private string m_strDisplayName;
    private string m_strFormula;
    private string m_strDisplayedFormula;
    private string m_strFilter = "";
    private FormatInfo m_formatInfo;
    /// <summary>
    /// Format the column started with; see OriginalFormatInfo, whose setter also overwrites the
    /// current format.
    /// </summary>
    private FormatInfo m_orignalFormatInfo;
    private DxColumnFlags m_flags = DxColumnFlags.None;
    private DxSubTotalMode m_subTotalMode;
    private DxCombineMode m_combineMode;


    /// <summary>
    /// Internal, so only code in this assembly can subscribe; both events are raised only from the
    /// CombineMode setter.
    /// </summary>
    internal event CombineModeChangedEventHandler CombineModeChanged;
    internal event CombineModeChangingEventHandler CombineModeChanging;

    public DxColumn2()
    {
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: strings and enum values are copied, reference-type
    /// fields are shared rather than duplicated, and the event fields are copied too, so the copy
    /// notifies the same subscribers.
    /// </summary>
    public DxColumn2 CreateCopy()
    {
      DxColumn2 column = MemberwiseClone() as DxColumn2;
      return column;
    }

    #region ISerializable Members

    /// <summary>
    /// Deserialization constructor, called by the formatter because the class implements
    /// ISerializable; the keys read here must match those written in GetObjectData.
    /// </summary>
    protected DxColumn2(SerializationInfo info, StreamingContext context)
    {
      m_strGlobalName = SerializationUtil.GetString("strGlobalName", info);
      m_strDisplayName = SerializationUtil.GetString("strDisplayName", info);
      m_strFormula = SerializationUtil.GetString("strFormula", info);
      m_strDisplayedFormula = SerializationUtil.GetString("strDisplayedFormula", info);
      m_strFilter = SerializationUtil.GetString("strFilter", info);

      m_formatInfo = SerializationUtil.GetValue<Autodesk.AutoCAD.DataExtraction.FormatInfo>("FormatInfo", info);
      // If the original format cannot be read, the current format is used as the original as well.
      try
      {
        m_orignalFormatInfo = SerializationUtil.GetValue<Autodesk.AutoCAD.DataExtraction.FormatInfo>("OriginalFormatInfo", info);
      }
      catch
      {
        m_orignalFormatInfo = m_formatInfo;
      }
      m_flags = SerializationUtil.GetValue<Autodesk.AutoCAD.DataExtraction.DxColumnFlags>("flags", info);
      m_subTotalMode = SerializationUtil.GetValue<Autodesk.AutoCAD.DataExtraction.DxSubTotalMode>("subTotalMode", info);
      // A stream without a readable combine mode gets Separate.
      try
      {
        m_combineMode = SerializationUtil.GetValue<DxCombineMode>("combineMode", info);
      }
      catch
      {
        m_combineMode = DxCombineMode.Separate;
      }
    }

    /// <summary>
    /// Writes every field under the keys the protected constructor reads; renaming a key breaks
    /// reading of data already written.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {

      info.AddValue("strGlobalName", m_strGlobalName);
      info.AddValue("strDisplayName", m_strDisplayName);
      info.AddValue("strFormula", m_strFormula);
      info.AddValue("strDisplayedFormula", m_strDisplayedFormula);
      info.AddValue("strFilter", m_strFilter);
      info.AddValue("FormatInfo", m_formatInfo);
      info.AddValue("OriginalFormatInfo", m_orignalFormatInfo);
      info.AddValue("flags", m_flags);
      info.AddValue("subTotalMode", m_subTotalMode);
      info.AddValue("combineMode", m_combineMode);

    }
    #endregion

    #region IDxColumn2 Members

    public string GlobalName
    {
      get
      {
        return m_strGlobalName;
      }
      set
      {
        m_strGlobalName = value;
      }
    }

    public string DisplayName
    {
      get
      {
        return m_strDisplayName;
      }
      set
      {
        m_strDisplayName = value;
      }
    }

    public string Formula
    {
      get
      {
        return m_strDisplayedFormula;
      }
      set
      {
        m_strDisplayedFormula = value;
      }
    }
    public string DisplayedFormula
    {
      get
      {
        return m_strFormula;
      }
      set
      {
        m_strFormula = value;
      }
    }

    public DxColumnFlags Flags
    {
      get
      {
        return m_flags;
      }
      set
      {
        m_flags = value;
      }
    }

    public DxSubTotalMode SubTotalMode
    {
      get
      {
        return m_subTotalMode;
      }
      set
      {
        m_subTotalMode = value;
      }
    }

    public string Filter
    {
      get
      {
        return m_strFilter;
      }
      set
      {
        m_strFilter = value;
      }
    }

    public FormatInfo FormatInfo
    {
      get
      {
        return m_formatInfo;
      }
      set
      {
        m_formatInfo = value;
      }
    }

    /// <summary>
    /// Setting the original format also replaces the current one, so it resets any format change
    /// made through FormatInfo.
    /// </summary>
    public FormatInfo OriginalFormatInfo
    {
      get
      {
        return m_orignalFormatInfo;
      }
      set
      {
        m_orignalFormatInfo = value;
        m_formatInfo = value;
      }
    }
    public DxCombineMode CombineMode
    {
      get
      {
        return m_combineMode;
      }
      set
      {
        // Assigning the current mode does nothing and raises no events.
        if (m_combineMode != value)
        {
          DxCombineMode oldMode = m_combineMode;
          // Changing fires first with the old and proposed modes; if any handler sets Cancel, the
          // field keeps its old value and Changed is not raised.
          if (CombineModeChanging != null)
          {
            CombineModeChangingEventArgs e = new CombineModeChangingEventArgs(oldMode, value);
            CombineModeChanging(this, e);
            if (e.Cancel == true)
              return;
          }
          // The field is updated before Changed is raised, so handlers that read CombineMode see
          // the new mode.
          m_combineMode = value;
          if (CombineModeChanged != null && oldMode != value)
          {
            CombineModeChanged(this, new CombineModeChangedEventArgs(oldMode, m_combineMode));
          }

        }
      }
    }
    #endregion
  }
}
