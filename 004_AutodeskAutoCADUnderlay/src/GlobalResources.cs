/*
 * Fetches named resource objects through one static ResourceManager created on first use.
 */
using System.Resources;
using System.Globalization;

namespace Autodesk.AutoCAD.Underlay
{
  internal class GlobalResources
  {
    private static ResourceManager rm_;

    // Gets a resource object by name.
    public static object GetObject(string name)
    {
      if (rm_ == null)
      {
        rm_ = new ResourceManager(typeof(GlobalResources));
      }

      // Invariant culture makes the lookup ignore the thread's current UI culture.
      return rm_.GetObject(name, CultureInfo.InvariantCulture);
    }
  }
}
