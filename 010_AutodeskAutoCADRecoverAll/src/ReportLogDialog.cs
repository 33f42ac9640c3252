using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Windows.Forms;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.Forms;


namespace Autodesk.AutoCAD.RecoverAll{
    /// <summary>
    /// The dialog class that displays the recovery information form the application
    /// recover operation.
    /// </summary>
    public class ReportLogDialog : Form
    {
        /// <summary>
        /// Holds the recovery results. It is assigned only through RecoverInformation and must be
        /// set before Load fires.
        /// </summary>
        private RecoverEngine engine_;
        /// <summary>
        /// The section element most recently shown or hidden. Only the Navigating handler writes
        /// and reads it.
        /// </summary>
        private HtmlElement currentElement_;
        Autodesk.AutoCAD.Internal.Forms.HelpProvider helpProvider_;
        private System.ComponentModel.IContainer components;
        private WebBrowser reportWebBrowser;
        private Button clipboardButton;
        private Button closeButton;
        private Button helpButton;
        private ImageList imageList;

        /// <summary>
        /// class constructor
        /// </summary>
        public ReportLogDialog() : base()
        {
            InitializeComponent();
            reportWebBrowser.ContextMenuStrip = null;
            helpProvider_ = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();
            // The Help button and F1 both open this topic.
            helpProvider_.HelpTopic = "RECOVERALL";
        }

        /// <summary>
        /// The recovery state of the application
        /// </summary>
        internal RecoverEngine RecoverInformation
        {
            set{engine_ = value;}
        }

        private void ReportDialogLoad(object sender, System.EventArgs e)
        {
            // Holds the intermediate XML report, which is rewound and read back as the input to
            // the transform.
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
                // In order to get a pretty formatted HTML output
                // That is easy to debug, we format the writer.
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument(false);
                try
                {
                    writer.WriteStartElement("Report");
                    // The host drawing comes first, followed by each reference in key order. Each
                    // value is that file's error text, and BuildSection treats null or empty text
                    // as no error.
                    BuildSection(writer, true, engine_.XrefHostPath, engine_.XrefHostError);
                    foreach(string key in engine_.XrefFullPaths.Keys)
                    {
                        BuildSection(writer, false, key, (string)engine_.XrefFullPaths[key]);
                    }
                    writer.WriteEndElement(); // close the root element
                    // The stream must hold the whole document before it is rewound and read.
                    writer.Flush();
                    XslCompiledTransform transform = new XslCompiledTransform();
                    // The stylesheet markup is passed as a string and parsed as a complete
                    // document, not opened as a file path.
                    XmlReader source = new XmlTextReader(LocalResources.XSLTFile1, XmlNodeType.Document, null);
                    transform.Load(source);
                    StringBuilder sb = new StringBuilder();
                    XmlWriterSettings settings = new XmlWriterSettings();
                    // Without the XML declaration, the browser receives plain HTML markup.
                    settings.OmitXmlDeclaration = true;
                    XmlWriter writerToHtmlString = XmlWriter.Create(sb, settings);
                    XsltArgumentList arg = new XsltArgumentList();
                    // Passes localized header text into the stylesheet as parameters with an empty
                    // namespace.
                    arg.AddParam("DrawingHeader", "", LocalResources.DrawingHeader);
                    arg.AddParam("PathHeader", "", LocalResources.PathHeader);
                    stream.Position = 0;
                    XmlReader reader=new XmlTextReader(stream);
                    transform.Transform(reader, arg, writerToHtmlString);
                    source.Close();
                    writerToHtmlString.Flush();
                    reportWebBrowser.DocumentText = sb.ToString();
                    writerToHtmlString.Close();
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Flush();
                        writer.Close();
                        writer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one Drawing element with the file name, directory and status. For example,
        /// C:\work\plan.dwg gives name plan.dwg, path C:\work and log C:\work\plan.adt. Status is
        /// Fail with the error text, Fail with a not-found message, or Success with a Log child.
        /// </summary>
        void BuildSection(XmlTextWriter writer, bool expandSection, string filename, string error)
        {
            DebugUtil.Assert(filename != null && filename.Length > 3);
            // A path of three characters or fewer writes nothing, so that file gets no section in
            // the report.
            if (filename == null || filename.Length <= 3) {return;}

            StreamReader reader = null;

            try
            {
                string name = Path.GetFileName(filename);
                string logFile = Path.ChangeExtension(filename, ".adt");
                writer.WriteStartElement("Drawing");
                writer.WriteAttributeString("name", name);
                writer.WriteAttributeString("path", Path.GetDirectoryName(filename));
                writer.WriteAttributeString("logtitle", LocalResources.DrawingRecoverLog);

                // Attributes must be written before any text content, so each branch writes status
                // before calling WriteString.
                if (error != null && error.Length > 0)
                {
                    writer.WriteAttributeString("status", "Fail");
                    writer.WriteString(error);
                }
                else
                {
                    // Missing files and directories raise IOException subclasses and fall into the
                    // Fail branch. Other exceptions leave the method through the finally block.
                    try { reader = new StreamReader(logFile, System.Text.Encoding.Default); }
                    catch(IOException) { reader = null; }

                    if (reader == null)
                    {
                        writer.WriteAttributeString("status", "Fail");
                        writer.WriteString(LocalResources.LogFileNotFoundError);
                    }
                    else
                    {
                        writer.WriteAttributeString("status", "Success");
                        writer.WriteStartElement("Log");

                        StringBuilder value = new StringBuilder();
                        bool prevLineEmpty = false;
                        string str;

                        while(null != (str = reader.ReadLine()))
                        {
                            // Lines containing a slash or backslash are dropped. Runs of blank or
                            // whitespace-only lines collapse to one: "a", "", "  ", "b" keeps "a",
                            // "" and "b". A dropped line does not reset prevLineEmpty.
                            if (!str.Contains("\\") &&
                                !str.Contains("/"))
                            {
                                if (str.Length == 0 || str.Trim().Length == 0)
                                {
                                    if (prevLineEmpty)
                                        continue;
                                    else
                                        prevLineEmpty = true;
                                }
                                else
                                    prevLineEmpty = false;

                                value.Append(str + System.Environment.NewLine );
                            }
                        }
                        // When every line was dropped, the Log element stays empty.
                        if (value.Length > 0)
                            writer.WriteString(value.ToString());
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            finally
            {
                // Closes the log file even if writing the XML throws.
                if (reader != null) {reader.Close();}
            }
        }
        private void btnClipBoardClick(object sender, System.EventArgs e)
        {
            // Copies the body's text without markup and replaces whatever was on the clipboard.
            string s = reportWebBrowser.Document.Body.OuterText;
            Clipboard.Clear();
            Clipboard.SetText(s);
        }
        private void btnCloseClick(object sender, System.EventArgs e)
        {
            // Enter and Esc also close the dialog, because closeButton is both the AcceptButton
            // and the CancelButton.
            Close();
        }

        private void btnHelpClick(object sender, System.EventArgs e)
        {
            helpProvider_.InvokeHelp();
        }

        private void ReportLogDialog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                helpProvider_.InvokeHelp();
            }
        }
        private void reportWebBrowser_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            string navigatingUrl = e.Url.ToString();

            // Only an exact match is handled; every other navigation goes ahead.
            if (navigatingUrl == "app://toggle/")
            {
                HtmlDocument htmlDoc = reportWebBrowser.Document;
                DebugUtil.Assert(htmlDoc != null);
                if (htmlDoc != null)
                {
                    HtmlElement activeElement = htmlDoc.ActiveElement;
                    if (activeElement != null)
                    {
                        string id = activeElement.Id;
                        // The clicked element's id is the section's id plus one trailing
                        // character, so removing that character finds the section. For example,
                        // "d2x" gives "d2".
                        string elementId = id.Substring(0, id.Length - 1);
						if ( elementId != null)
						{
						    currentElement_ = htmlDoc.GetElementById(elementId);
							string str = currentElement_.Style;
							// A style containing "none" means the section is hidden, so the
							// section is shown and the button's icon changes. Otherwise the
							// section is hidden again.
							if (str != null && str.Contains("none"))
							{
								activeElement.Style = "cursor: hand;background:URL(\"res://AcRecoverAll.dll/106\");width: 16;height: 16;";

								currentElement_.Style = "display:\"inline\";margin: 14px; font-size:12; font-fmaily: verdana;";

							}
							else
							{
								activeElement.Style = "cursor: hand;background:URL(\"res://AcRecoverAll.dll/105\");width: 16;height: 16;";
								currentElement_.Style = "display: \"none\";margin: 14px; font-size:12; font-fmaily: verdana;";
							}
						}
                    }
                }
                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns imageList, so disposing it releases the images.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the controls from form resources and wires the Load, KeyDown, Navigating and
        /// button handlers. ScriptErrorsSuppressed keeps script errors in the page from showing
        /// dialogs.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportLogDialog));
            reportWebBrowser = new WebBrowser();
            clipboardButton = new Button();
            imageList = new ImageList(components);
            closeButton = new Button();
            helpButton = new Button();
            this.SuspendLayout();
            //
            // reportWebBrowser
            //
            resources.ApplyResources(reportWebBrowser, "reportWebBrowser");
            reportWebBrowser.MinimumSize = new System.Drawing.Size(50, 50);
            reportWebBrowser.Name = "reportWebBrowser";
            reportWebBrowser.ScriptErrorsSuppressed = true;
            reportWebBrowser.Navigating += new WebBrowserNavigatingEventHandler(reportWebBrowser_Navigating);
            //
            // clipboardButton
            //
            resources.ApplyResources(clipboardButton, "clipboardButton");
            clipboardButton.ImageList = imageList;
            clipboardButton.Name = "clipboardButton";
            clipboardButton.UseVisualStyleBackColor = true;
            clipboardButton.Click += new System.EventHandler(btnClipBoardClick);
            //
            // imageList
            //
            imageList.ImageStream = (ImageListStreamer)resources.GetObject("imageList.ImageStream");
            imageList.TransparentColor = System.Drawing.Color.Transparent;
            imageList.Images.SetKeyName(0, "1_COPY.ico");
            //
            // closeButton
            //
            resources.ApplyResources(closeButton, "closeButton");
            closeButton.DialogResult = DialogResult.Cancel;
            closeButton.Name = "closeButton";
            closeButton.UseVisualStyleBackColor = true;
            closeButton.Click += new System.EventHandler(btnCloseClick);
            //
            // helpButton
            //
            resources.ApplyResources(helpButton, "helpButton");
            helpButton.Name = "helpButton";
            helpButton.UseVisualStyleBackColor = true;
            helpButton.Click += new System.EventHandler(btnHelpClick);
            //
            // ReportLogDialog
            //
            AcceptButton = closeButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            CancelButton = closeButton;
            this.Controls.Add(helpButton);
            this.Controls.Add(closeButton);
            this.Controls.Add(clipboardButton);
            this.Controls.Add(reportWebBrowser);
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "ReportLogDialog";
            ShowInTaskbar = false;
            KeyPreview = true;
            this.KeyDown += new KeyEventHandler(ReportLogDialog_KeyDown);
            Load += new System.EventHandler(ReportDialogLoad);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Delegate type taking two integers and a string.
    /// </summary>
    public delegate void ResponseDelegate(int i, int j, string str);
}
