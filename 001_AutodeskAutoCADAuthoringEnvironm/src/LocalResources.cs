// The part's localized strings (LocalResources.resx next to this file), read by key.
using System.Globalization;
using System.Resources;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    internal static class LocalResources
    {
        private static readonly ResourceManager sManager = new ResourceManager(typeof(LocalResources));

        /// <summary>The string of a key in the current UI culture, or null when the key is missing.</summary>
        public static string GetString(string key)
        {
            return sManager.GetString(key, CultureInfo.CurrentUICulture);
        }
    }
}
