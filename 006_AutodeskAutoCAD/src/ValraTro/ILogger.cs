namespace Autodesk.AutoCAD.ValraTro
{
    /***************************************************************
     * Defines the I/F to be implemented by the real migrator logger
     ***************************************************************/

    public interface ILogger
    {

        /// <summary>
        /// Both must be called; LogXMLFinalize closes the XML document that LogXMLInitialize
        /// opened.
        /// </summary>
        void LogXMLInitialize();
        void LogXMLFinalize();
    }
}
