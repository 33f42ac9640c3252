using System.Runtime.Serialization;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>
  /// Typed reads from a SerializationInfo. A missing key throws (SerializationException),
  /// as the callers that fall back to a default expect.
  /// </summary>
  internal static class SerializationUtil
  {
    public static string GetString(string name, SerializationInfo info)
    {
      return info.GetString(name);
    }

    public static T GetValue<T>(string name, SerializationInfo info)
    {
      return (T)info.GetValue(name, typeof(T));
    }
  }
}
