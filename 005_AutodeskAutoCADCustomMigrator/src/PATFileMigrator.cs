using Autodesk.Customization;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Worker methods for migration of PAT files.
    /// </summary>
    public class PATFileMigrator : FileMigrator
    {
        #region Construction routines
        /// <summary>
        /// Adds nothing to FileMigrator, so all PAT handling comes from the base class.
        /// </summary>
        public PATFileMigrator()
        {
        }
        #endregion Construction routines
    }
}
