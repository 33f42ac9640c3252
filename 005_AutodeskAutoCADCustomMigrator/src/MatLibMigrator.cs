/*
 * Base for material library migrators: stores the registry roots of the source and target releases
 * and gets logging through Logable.
 */
using Microsoft.Win32;
namespace Autodesk.AutoCAD.CustomMigrator
{
    public class MatLibMigrator : Logable
    {
        protected string SrcProductRegRoot { get; set; }

        protected string TargetProductRegRoot { get; set; }

        public MatLibMigrator(string srcProductRegRoot, string dstProductRegRoot, IXmlLog logger)
            : base(logger)
        {
            SrcProductRegRoot = srcProductRegRoot;
            TargetProductRegRoot = dstProductRegRoot;
        }

    }
}
