/*
 * Top-level extraction settings: read-only details of the serialized file (name, version,
 * timestamp, size) plus the drawing extractor, the report, the output settings and the wizard
 * choices.
 */
using System;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DataExtraction
{
    public interface IDxExtractionSettings
    {
        #region Serialization info
        string Filename { get;}
        Version Version { get;}
        DateTime Timestamp { get;}
        long Filesize { get;}
        #endregion

        IDxDrawingDataExtractor DrawingDataExtractor{ get;}
        IDxReport Report { get;set;}
        IDxOutputSettings OutputSettings { get;set;}
        WizardSettings WizardSettings { get;}
    }
}
