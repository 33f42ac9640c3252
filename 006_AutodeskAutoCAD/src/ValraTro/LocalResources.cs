using Autodesk.AutoCAD.CustomMigrator;
using System.Resources;

namespace Autodesk.AutoCAD.ValraTro
{
    /// <summary>
    /// Looks up a string in the ValraTro resources first, then in the MileTor resources. Returns
    /// null if neither has the key.
    /// </summary>
    class LocalResources
    {
        /// <summary>
        /// Empty classes used only as type anchors; their names pick which embedded resources each
        /// ResourceManager loads.
        /// </summary>
        private class ValraTroResources
        {
        }

        private class MileTorResources
        {
        }

        private LocalResources()
        {
        }


        public static string GetString(string sKey)
        {
            // Created lazily on first use. Not thread-safe, though two concurrent callers would
            // only build the same managers twice.
            if (null == m_MileTorResourceMgr || null == m_ValraTroResourceMgr)
            {
                // Resources will be searched in:
                //    1.Satellite resources, found in subdirectories with the name of the culture/language, such as "en-US"
                //    2.The main assembly itself, // App.resx->App.exe
                //    3.The .resources file embedded into the .NET module assembly, foundng for example PresentationCore, giving PresentationCore.resources.dll
                //    4.Fallback to neutral language by removing culture from resx filename, for example PresentationCore.fr-CA.resx->PresentationCore.resx
                m_ValraTroResourceMgr = new ResourceManager(typeof(ValraTroResources));
                m_MileTorResourceMgr = new System.Resources.ResourceManager(typeof(MileTorResources));
            }

            string targetValue = m_ValraTroResourceMgr.GetString(sKey);
            if (targetValue == null)
                targetValue = m_MileTorResourceMgr.GetString(sKey);

            return targetValue;
        }
        static System.Resources.ResourceManager m_MileTorResourceMgr;
        static System.Resources.ResourceManager m_ValraTroResourceMgr;
    }
}
