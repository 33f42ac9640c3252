/*
 * Holds one library's display name and file path, matching the name and file attributes of a
 * Library element in the browser state XML.
 */
using System.IO;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Represents the name/path strings for an entry under section UserMatLib 
    /// in registry: HKCU\Software\Autodesk\AutoCAD\{Product}\{Release}\{LOCALEID}\Profiles\*\Dialogs\MaterialBrowser\MaterialBrowserState
    /// </summary>
    public class UserMatLibEntry
    {
        public string Path { get; set; }
        public string Name { get; set; }
    }
}
