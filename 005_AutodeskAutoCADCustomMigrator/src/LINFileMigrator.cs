/*
 * Adds nothing to FileMigrator and uses its merge and copy logic unchanged.
 */
using System.Windows.Forms;

namespace Autodesk.AutoCAD.CustomMigrator
{
	public class LINFileMigrator : FileMigrator
	{
        public LINFileMigrator() {}
    }
}
