using System;
using System.ComponentModel;
using Autodesk.AutoCAD.ComponentModel;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>
  /// A property to extract, named by its global name (the host property's name). The host's
  /// property descriptor is looked up per object, since block attributes are per-instance properties.
  /// </summary>
  public class DxPropertyDescriptor : IDxPropertyDescriptor
  {
    private string m_globalName;
    private Type m_type;
    private string m_category;
    private PropertyDescriptor m_pd;

    public DxPropertyDescriptor(PropertyDescriptor pd)
      : this(pd.Name, pd.DisplayName, pd.PropertyType, pd.Category)
    {
      m_pd = pd;
    }

    public DxPropertyDescriptor(string globalName, string displayName, Type type, string category)
    {
      m_globalName = globalName;
      DisplayName = String.IsNullOrEmpty(displayName) ? globalName : displayName;
      m_type = type ?? typeof(string);
      m_category = category ?? "";
    }

    /// <summary>The localized name of the General category.</summary>
    public static string GetGeneralCategoryDisplayName()
    {
      return LocalResources.GetString("GeneralCategoryName");
    }

    public string GlobalName { get { return m_globalName; } }
    public string DisplayName { get; set; }
    public Type PropertyType { get { return m_type; } }
    public PropertyDescriptor PropertyDescriptor { get { return m_pd; } }
    public string Category { get { return m_category; } }

    /// <summary>The property's value on obj, or null when obj has no such property.</summary>
    public object GetValue(object obj)
    {
      if (obj == null)
        return null;
      PropertyDescriptor pd = TypeManager.Instance[obj.GetType()].GetProperties(obj).Find(m_globalName, false);
      return pd == null ? null : pd.GetValue(obj);
    }
  }
}
