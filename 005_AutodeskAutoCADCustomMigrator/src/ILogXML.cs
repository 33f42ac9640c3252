using System;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Creates a structured XML log
    /// </summary>
    public interface IXmlLog
    {
        void LogXMLStartSection(LogSection section);
        void LogXMLEndSection();
        void LogXMLElement(LogOperation operation, LogCategory category, String message);
    }
}
