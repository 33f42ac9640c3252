using System.Resources;

namespace Autodesk.AutoCAD.DataExtraction
{
  internal class LocalResources
  {
    private static ResourceManager rm_;

    // Gets a resource string by name.
    public static string GetString(string name)
    {
      if (rm_ == null)
      {
        rm_ = new ResourceManager(typeof(LocalResources));
      }

      // Uses the current UI culture, so strings follow the user's language.
      return rm_.GetString(name);
    }
  }
}
