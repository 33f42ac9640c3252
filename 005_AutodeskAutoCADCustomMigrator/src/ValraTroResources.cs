/*
 * Wraps a ResourceManager so other classes of the library can look up localized strings by key.
 * Each instance loads its resources from the entry assembly, which is the executable that started
 * the process.
 */
using System.Text;
using System.Resources;
using System.Reflection;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Class to allow other MileTor classes to access the resource
    /// files for the different supported languages
    /// </summary>
	internal class ValraTroResources
	{
        private ResourceManager m_RM;

        public ValraTroResources()
        {
            m_RM = new ResourceManager("Autodesk.AutoCAD.ValraTro.MileTorResources", Assembly.GetEntryAssembly());
        }


        /// <summary>
        /// Looks up a resource string value using the specified key
        /// </summary>
        /// 
        /// <param name="sKey"> Name of the string </param>
        /// 
        /// <returns>
        /// Value of the resource string resource key
        /// </returns>
        public string GetString(string sKey)
        {
            // Uses the current UI culture and falls back to the neutral resources; an unknown key
            // returns null.
            return this.m_RM.GetString(sKey);
        }
    }
}
