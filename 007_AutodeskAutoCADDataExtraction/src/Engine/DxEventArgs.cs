using System;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>Progress of an extraction: the drawing being read, n of total.</summary>
  public class DxProgressEventArgs : EventArgs
  {
    public DxProgressEventArgs(string filename, int index, int count)
    {
      Filename = filename;
      Index = index;
      Count = count;
    }
    public string Filename { get; private set; }
    public int Index { get; private set; }
    public int Count { get; private set; }
  }

  /// <summary>An error met while extracting; a handler sets Cancel to stop the extraction.</summary>
  public class DxErrorEventArgs : EventArgs
  {
    public DxErrorEventArgs(string filename, string message)
    {
      Filename = filename;
      Message = message;
    }
    public string Filename { get; private set; }
    public string Message { get; private set; }
    public bool Cancel { get; set; }
  }
}
