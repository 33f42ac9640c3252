using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.AutoCAD.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>An object type to extract (an object class, keyed by its full name) and its chosen properties.</summary>
  public class DxTypeDescriptor : IDxTypeDescriptor
  {
    private Type m_type;
    private string m_globalName;
    private List<IDxPropertyDescriptor> m_props = new List<IDxPropertyDescriptor>();
    private Dictionary<string, IDxPropertyDescriptor> m_map = new Dictionary<string, IDxPropertyDescriptor>();

    public DxTypeDescriptor(Type type)
      : this(type, type.FullName, DxLocalizedNameHelper.GetLocalizedTypeName(type))
    {
    }

    protected DxTypeDescriptor(Type type, string globalName, string displayName)
    {
      m_type = type;
      m_globalName = globalName;
      DisplayName = displayName;
    }

    /// <summary>The global type name an object is extracted under: its block's key for a block reference
    /// (not an anonymous table block), else its class's full name.</summary>
    internal static string GetObjectKey(DBObject obj)
    {
      BlockReference br = obj as BlockReference;
      if (br != null && !br.Name.StartsWith("*T"))
        return BlockReferenceTypeDescriptor.GetKeyName(DxUtil.GetHumanReadableBlockName(br));
      return obj.GetType().FullName;
    }

    /// <summary>A descriptor for the type of obj.</summary>
    internal static DxTypeDescriptor ForObject(DBObject obj)
    {
      BlockReference br = obj as BlockReference;
      if (br != null && !br.Name.StartsWith("*T"))
        return new BlockReferenceTypeDescriptor(DxUtil.GetHumanReadableBlockName(br));
      return new DxTypeDescriptor(obj.GetType());
    }

    /// <summary>A descriptor for a global type name as a .dxe stores it, or null if no such type exists.</summary>
    internal static DxTypeDescriptor FromGlobalName(string globalName, string displayName)
    {
      DxTypeDescriptor td;
      string block = BlockReferenceTypeDescriptor.GetBlockName(globalName);
      if (block != null)
        td = new BlockReferenceTypeDescriptor(block);
      else
      {
        Type t = typeof(DBObject).Assembly.GetType(globalName, false);
        if (t == null || !typeof(DBObject).IsAssignableFrom(t))
          return null;
        td = new DxTypeDescriptor(t);
      }
      if (!String.IsNullOrEmpty(displayName))
        td.DisplayName = displayName;
      return td;
    }

    public string GlobalName { get { return m_globalName; } }
    public string DisplayName { get; set; }
    public IDxPropertyDescriptor[] Properties { get { return m_props.ToArray(); } }
    public Dictionary<string, IDxPropertyDescriptor> PropertyMap { get { return m_map; } }
    public virtual bool HasPerInstanceProperties { get { return false; } }
    public bool IsInUse { get; set; }
    public Type Type { get { return m_type; } }

    /// <summary>Adds the properties that the objects of this type in the drawing have, and marks the type in use.</summary>
    public void AddProperties(DatabaseWrapper dbw)
    {
      dbw.VisitEntities(delegate (Entity ent)
      {
        if (GetObjectKey(ent) != m_globalName)
          return;
        IsInUse = true;
        foreach (PropertyDescriptor pd in TypeManager.Instance[ent.GetType()].GetProperties(ent))
        {
          if (!m_map.ContainsKey(pd.Name))
            AddProperty(new DxPropertyDescriptor(pd));
        }
      });
    }

    public void AddProperty(IDxPropertyDescriptor prop)
    {
      if (m_map.ContainsKey(prop.GlobalName))
        return;
      m_props.Add(prop);
      m_map[prop.GlobalName] = prop;
    }

    public void RemoveProperty(IDxPropertyDescriptor prop)
    {
      if (m_map.Remove(prop.GlobalName))
        m_props.RemoveAll(p => p.GlobalName == prop.GlobalName);
    }

    public IDxTypeDescriptor CreateCopy(List<string> propGlobalNames)
    {
      DxTypeDescriptor copy = (DxTypeDescriptor)MemberwiseClone();
      copy.m_props = new List<IDxPropertyDescriptor>();
      copy.m_map = new Dictionary<string, IDxPropertyDescriptor>();
      foreach (IDxPropertyDescriptor p in m_props)
      {
        if (propGlobalNames == null || propGlobalNames.Contains(p.GlobalName))
          copy.AddProperty(p);
      }
      return copy;
    }

    public IDxTypeDescriptor CreateCopy()
    {
      return CreateCopy(null);
    }
  }

  /// <summary>The type of the references to one block; its properties include the per-instance ones (attributes).</summary>
  public class BlockReferenceTypeDescriptor : DxTypeDescriptor
  {
    private const string kKeyPrefix = "Block:";

    public BlockReferenceTypeDescriptor(string blockName)
      : base(typeof(BlockReference), GetKeyName(blockName), blockName)
    {
    }

    /// <summary>The global type name of the block named blockName.</summary>
    public static string GetKeyName(string blockName)
    {
      return kKeyPrefix + blockName;
    }

    /// <summary>The block name in a global type name, or null if it names no block.</summary>
    internal static string GetBlockName(string keyName)
    {
      return keyName.StartsWith(kKeyPrefix) ? keyName.Substring(kKeyPrefix.Length) : null;
    }

    public override bool HasPerInstanceProperties { get { return true; } }
  }
}
