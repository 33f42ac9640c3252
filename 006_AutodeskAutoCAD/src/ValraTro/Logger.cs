/*
 * Writes a migration run's log as an XML file and a plain-text file. XmlLogger and TxtLogger each
 * delete the previous file on initialize, open it for exclusive append, and close it on finalize.
 * FileLogger joins the two: initialize and finalize reach both, section and element calls reach
 * only XML, and Log2File reaches only text. MigrationLogger, ResetSettingsLogger and
 * BackupSettingsLogger fix the file names inside a folder. Calls must go initialize, then writes,
 * then finalize, since writing uses a writer that is null before initialize and after finalize.
 */
using Autodesk.AutoCAD.CustomMigrator;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Autodesk.AutoCAD.ValraTro
{
    public abstract class Logger : ILogger
    {
        public string LogFile { get; set; }

        public Logger(string logFileName)
        {
            LogFile = logFileName;
        }

        /// <summary>
        /// Each log starts empty even though the file is then opened in Append mode.
        /// </summary>
        protected void DeletePreviousLogFile()
        {
            MigUtil.Verify(MigUtil.DeleteFile(LogFile, false));
        }

        public abstract void LogXMLInitialize();
        public abstract void LogXMLFinalize();
    }

    public class XmlLogger : Logger, IXmlLog
    {
        public string XsltFileName { get; protected set; }
        private XmlTextWriter MainWriter { get; set; }

        /// <param name="logFileName"></param>
        /// <param name="xsltFileName">Default is null. In this case no style sheet field will be written to generated log. 
        /// And you, as a caller to this constructor, should reference the .xsl programmatically.</param>
        public XmlLogger(string logFileName, string xsltFileName)
            : base(logFileName)
        {
            XsltFileName = xsltFileName;
        }

        #region Initialize and Finalize

        /// <summary>
        /// For example, a LogFile of C:\M\Run.xml with migration.xsl copies the style sheet to
        /// C:\M\migration.xsl. The source is read from the entry assembly's folder plus the
        /// language folder, and the copy happens only when the target is absent and the source
        /// exists.
        /// </summary>
        public override void LogXMLInitialize()
        {
            // Copy corresponding Log.xsl to write location
            if (!String.IsNullOrEmpty(XsltFileName))
            {
                var toFile = Path.Combine(Path.GetDirectoryName(LogFile), 
                    Path.GetFileName(XsltFileName));

                string entryAssemblyLocation = Assembly.GetEntryAssembly().Location;

                string sourcePath = Path.Combine(Path.GetDirectoryName(entryAssemblyLocation),
                    MigUtil.GetProductLanguageFolder(),
                    Path.GetFileName(XsltFileName));

                if (!File.Exists(toFile) && File.Exists(sourcePath))
                {
                    CachedFileCopier.Copy(sourcePath, toFile, false, true);
                }
            }

            DeletePreviousLogFile();

            // FileShare.None keeps the file locked against any other open until finalize.
            var fileLogStream = new FileStream(LogFile, FileMode.Append, FileAccess.Write, FileShare.None);
            fileLogStream.Seek(0, SeekOrigin.End);
            // A null encoding makes XmlTextWriter write UTF-8 and omit the encoding attribute from
            // the XML declaration.
            MainWriter = new XmlTextWriter(fileLogStream, null);

            // Writer Start
            MainWriter.Formatting = System.Xml.Formatting.Indented;
            MainWriter.WriteStartDocument();
            if (!String.IsNullOrEmpty(XsltFileName))
            {
                // The href is XsltFileName as given, resolved relative to the log, so it matches
                // the copied sheet when it is a bare file name.
                var styleSheetInformation = string.Format("type='text/xsl' href='{0}'", XsltFileName);
                MainWriter.WriteProcessingInstruction("xml-stylesheet", styleSheetInformation);
            }

            // The root Log element stays open until LogXMLFinalize; each Flush puts the partial
            // log on disk.
            MainWriter.WriteStartElement("Log");

            MainWriter.Flush();
        }

        /// <summary>
        /// WriteEndDocument also closes any section still open. Setting the writer to null makes a
        /// second call do nothing.
        /// </summary>
        public override void LogXMLFinalize()
        {
            if (MainWriter != null)
            {
                // <Log>
                MainWriter.Formatting = System.Xml.Formatting.Indented;
                MainWriter.WriteEndElement();

                MainWriter.WriteEndDocument();
                MainWriter.Flush();
                MainWriter.Close();
                MainWriter = null;
            }
        }

        #endregion Initialize and Finalize

        #region Write to log

        /// <summary>
        /// Opens a Section element named by the enum's description; it stays open until
        /// LogXMLEndSection, so elements logged in between nest inside it.
        /// </summary>
        public void LogXMLStartSection(LogSection section)
        {
            MainWriter.Formatting = System.Xml.Formatting.Indented;
            var sSection = Migrator.GetEnumDescription(typeof(LogSection), section);
            MainWriter.WriteStartElement("Section");
            MainWriter.WriteStartAttribute(null, "Name", null);
            MainWriter.WriteString(sSection);
            MainWriter.WriteEndAttribute();
            MainWriter.Flush();
        }

        /// <summary>
        /// The element is named by the operation's description and has a Category attribute, with
        /// the message as its text.
        /// </summary>
        public void LogXMLElement(LogOperation operation, LogCategory category, string message)
        {
            MainWriter.Formatting = System.Xml.Formatting.Indented;
            var sOperation = Migrator.GetEnumDescription(typeof(LogOperation), operation);
            var sCategory = Migrator.GetEnumDescription(typeof(LogCategory), category);
            MainWriter.WriteStartElement(sOperation);
            MainWriter.WriteStartAttribute(null, "Category", null);
            MainWriter.WriteString(sCategory);
            MainWriter.WriteEndAttribute();
            MainWriter.WriteString(message);
            MainWriter.WriteEndElement();
            MainWriter.Flush();
        }

        /// <summary>
        /// Closes the innermost open element, so each call must match an earlier
        /// LogXMLStartSection.
        /// </summary>
        public void LogXMLEndSection()
        {
            MainWriter.Formatting = System.Xml.Formatting.Indented;
            MainWriter.WriteEndElement();
            MainWriter.Flush();
        }

        /// <summary>
        /// Opens the log with IExplore.exe only when the file exists; Process.Start can still
        /// throw, and the import dialog catches that.
        /// </summary>
        public void ViewLog()
        {
            if (MigUtil.Verify(File.Exists(LogFile), "Log file doesn't exist: " + LogFile))
            {
                Process.Start("IExplore.exe", LogFile);
            }
        }

        #endregion Write to log
    }

    public class TxtLogger : Logger, ITxtLog
    {
        protected FileStream Stream { get; set; }
        protected StreamWriter Writer { get; set; }

        public TxtLogger(string logFileName)
            : base(logFileName)
        {
        }

        public override void LogXMLInitialize()
        {
            DeletePreviousLogFile();

            Stream = new FileStream(LogFile, FileMode.Append, FileAccess.Write, FileShare.None);
            // Encoding.Default is the system's default encoding.
            Writer = new StreamWriter(Stream, Encoding.Default);
        }

        public override void LogXMLFinalize()
        {
            if (Writer != null)
            {
                Writer.Flush();
                Writer.Close();
                Writer = null;
            }

            if (Stream != null)
            {
                Stream.Close();
                Stream = null;
            }
        }

        /// <summary>
        /// Each entry is followed by a blank line, for example "abc" becomes "abc\r\n\r\n". The
        /// StreamWriter buffers text, so it may not reach disk until LogXMLFinalize flushes it.
        /// </summary>
        public void Log2File(string sLine)
        {
            sLine += "\r\n\r\n";
            Writer.Write(sLine);
        }
    }

    public abstract class FileLogger : ILogger, IFileLog, IXmlLog, ITxtLog
    {
        public XmlLogger XmlLogger { get; set; }
        public TxtLogger TxtLogger { get; set; }

        /// <summary>
        /// Opens the XML log first, then the text log.
        /// </summary>
        public void LogXMLInitialize()
        {
            XmlLogger.LogXMLInitialize();
            TxtLogger.LogXMLInitialize();
        }

        public void LogXMLFinalize()
        {
            XmlLogger.LogXMLFinalize();
            TxtLogger.LogXMLFinalize();
        }

        public void LogXMLElement(LogOperation operation, LogCategory category, string message)
        {
            XmlLogger.LogXMLElement(operation, category, message);
        }

        public void LogXMLEndSection()
        {
            XmlLogger.LogXMLEndSection();
        }

        public void LogXMLStartSection(LogSection section)
        {
            XmlLogger.LogXMLStartSection(section);
        }

        public void Log2File(string sLine)
        {
            TxtLogger.Log2File(sLine);
        }
    }

    public class MigrationLogger : FileLogger
    {
        public const string FileName_Xslt = "migration.xsl";

        public MigrationLogger(string migrationFolder)
        {
            // The text log name comes from a localized resource, and the XML log uses the same
            // name with an .xml extension, so "Mig.log" gives "Mig.xml".
            var txtLogFileName = Path.Combine(migrationFolder, LocalResources.GetString("LOG_FILE"));
            var xmlLogFileName = Path.ChangeExtension(txtLogFileName, ".xml");

            TxtLogger = new TxtLogger(txtLogFileName);
            XmlLogger = new XmlLogger(xmlLogFileName, FileName_Xslt);
        }
    }

    /// <summary>
    /// Writes only an XML log in the given folder and has no text log, so it has no Log2File.
    /// </summary>
    public class ResetSettingsLogger : XmlLogger
    {
        public const string FileName_Log = "ResetSettiings.xml";
        public const string FileName_Xslt = "migration.xsl";

        public ResetSettingsLogger(string logFolder)
            : base(Path.Combine(logFolder, ResetSettingsLogger.FileName_Log), FileName_Xslt)
        { }
    }

    public class BackupSettingsLogger : FileLogger
    {
        public const string FileName_Xml = "BackupSettings.xml";
        public const string FileName_Log = "BackupSettings.log";
        public const string FileName_Xslt = "migration.xsl";
        
        public BackupSettingsLogger(string migrationFolder)
        {
            // Both logs go in the migration folder under fixed names, with the style sheet
            // referenced by the XML log.
            TxtLogger = new TxtLogger(Path.Combine(migrationFolder, FileName_Log));
            XmlLogger = new XmlLogger(Path.Combine(migrationFolder, FileName_Xml), FileName_Xslt);
        }
    }
}
