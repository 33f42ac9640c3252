/*
 * Turns simple message calls into entries on an IXmlLog, giving each kind of call a fixed
 * operation and category: usage flags, general and detail messages, and errors. Section start and
 * end calls go straight through to the logger.
 */
namespace Autodesk.AutoCAD.CustomMigrator
{
    public class LogHelper
    {
        public IXmlLog Logger { get; private set; }

        public LogHelper(IXmlLog logger)
        {
            Logger = logger;
        }

        public void LogUsage(string flagValue)
        {
            Logger.LogXMLElement(LogOperation.Flag, LogCategory.Usage, flagValue);
        }

        public void LogGeneralInfo(string message, params object[] args)
        {
            Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, FormatString(message, args));
        }

        public void LogMessage(string message, params object[] args)
        {
            Logger.LogXMLElement(LogOperation.Message, LogCategory.DetailInfo, FormatString(message, args));
        }

        public void LogError(string error, params object[] args)
        {
            Logger.LogXMLElement(LogOperation.File, LogCategory.Error, FormatString(error, args));
        }

        /// <summary>
        /// string.Format treats braces in the message as placeholders, so a literal brace, or a
        /// placeholder index beyond args, throws FormatException. Subclasses may override this.
        /// </summary>
        protected virtual string FormatString(string message, object[] args)
        {
            return string.Format(message, args);
        }

        public void LogStartSection(LogSection section)
        {
            Logger.LogXMLStartSection(section);
        }

        public void LogEndSection()
        {
            Logger.LogXMLEndSection();
        }
    }
}
