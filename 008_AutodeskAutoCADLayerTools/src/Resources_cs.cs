using System.Text;
using System.Resources;
using System.Globalization;

namespace Autodesk.AutoCAD.LayerTools
{
    class GlobalResources 
    {
        #region private:
        // Manager to fetch the resources
        static ResourceManager rm_;
        #endregion

        #region functions
        // Method to load objects from the resources
        public static object GetObject(string name)
        {
            // The manager is created on first use. The check is not synchronized, so two threads
            // arriving together may each build one.
            if (rm_ == null)
            {
                rm_ = new ResourceManager(typeof(GlobalResources));
            }
            // Invariant culture always loads the neutral resources, whatever the UI language.
            return rm_.GetObject(name, CultureInfo.InvariantCulture);
        }
        #endregion
    }

    class LocalResources
    {
        #region private:
        // Manager to fetch the resources
        static ResourceManager rm_;
        #endregion

        #region functions
        // Method to load strings from the resources
        public static string GetString(string name)
        {
            if (rm_ == null)
            {
                rm_ = new ResourceManager(typeof(LocalResources));
            }
            // Uses the current UI culture, so localized strings are returned when satellite
            // assemblies exist.
            return rm_.GetString(name);
        }
        #endregion
    }
}
