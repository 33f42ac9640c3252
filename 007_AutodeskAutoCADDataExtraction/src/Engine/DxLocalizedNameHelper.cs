using System;

namespace Autodesk.AutoCAD.DataExtraction
{
  internal static class DxLocalizedNameHelper
  {
    /// <summary>The display name of an object class: a "Type.&lt;class&gt;" string resource, else the class name.</summary>
    public static string GetLocalizedTypeName(Type type)
    {
      string name = LocalResources.GetString("Type." + type.Name);
      return String.IsNullOrEmpty(name) ? type.Name : name;
    }
  }
}
