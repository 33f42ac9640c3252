/*
 * Base for classes that log: it holds a LogHelper, either built from a logger or passed in and
 * shared, and exposes that helper's logger to subclasses.
 */
namespace Autodesk.AutoCAD.CustomMigrator
{
    public class Logable
    {
        protected LogHelper LogHelper { get; set; }

        public Logable(IXmlLog logger)
        {
            LogHelper = new LogHelper(logger);
        }

        public Logable(LogHelper logHelper)
        {
            LogHelper = logHelper;
        }

        protected IXmlLog Logger
        {
            get { return LogHelper.Logger; }
        }
    }
}
