/*
 * The logging contracts and codes the migration library writes with (written for the build; they are
 * defined nowhere else): the text log, the file log that is both an XML log (IXmlLog, in ILogXML.cs)
 * and a text log, the section/operation/category values of XML log entries, and the AutoMigrate codes.
 */
namespace Autodesk.AutoCAD.CustomMigrator
{
    public interface ITxtLog
    {
        void Log2File(string line);
    }

    public interface IFileLog : IXmlLog, ITxtLog
    {
    }

    public enum LogSection
    {
        ImportCustomizationFile,
        ResetSettingsInit,
        ResetSettingsBackup,
        ResetSettingsReset,
        Ribbon
    }

    /// <summary>The XML log writes each entry as an element named after its operation.</summary>
    public enum LogOperation
    {
        Flag,
        Message,
        File,
        Registry,
        Info,
        Error,
        Copy,
        LogMessage,
        Set
    }

    public enum LogCategory
    {
        Usage,
        GeneralInfo,
        DetailInfo,
        Error,
        FileCopy,
        HiddenError,
        ProfileMigrated,
        Success,
        Exception,
        Skip,
        Copy,
        General,
        Palettes,
        ToolPalette
    }

    /// <summary>Values of the product's AutoMigrate setting; 1 and 2 mean "not migrated yet".</summary>
    public enum MigrationCodes
    {
        Migrate = 0,
        MigrationSuppressed = 3
    }
}
