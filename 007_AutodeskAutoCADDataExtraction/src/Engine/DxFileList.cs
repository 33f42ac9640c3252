using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>
  /// A file named in a .dxe: its path as stored (absolute, or relative to the folder given
  /// to Resolve) and the time (UTC) the drawing was last written when its data was taken.
  /// </summary>
  public class DxFileReference : IDxFileReference
  {
    private string m_path;

    public DxFileReference(string path, DateTime lastWriteTime)
    {
      m_path = path;
      LastWriteTime = lastWriteTime;
    }

    public string Path { get { return m_path; } }

    public DateTime LastWriteTime { get; set; }

    public string Resolve(string target)
    {
      if (String.IsNullOrEmpty(m_path))
        return "";
      if (System.IO.Path.IsPathRooted(m_path) || String.IsNullOrEmpty(target))
        return System.IO.Path.GetFullPath(m_path);
      return System.IO.Path.GetFullPath(System.IO.Path.Combine(target, m_path));
    }

    /// <summary>Points the reference at filename, kept relative to target when it lies below it.</summary>
    public bool Set(string target, string filename)
    {
      string full = System.IO.Path.GetFullPath(filename);
      m_path = full;
      if (!String.IsNullOrEmpty(target))
      {
        string dir = System.IO.Path.GetFullPath(target).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        if (full.StartsWith(dir, StringComparison.OrdinalIgnoreCase))
          m_path = full.Substring(dir.Length);
      }
      return File.Exists(full);
    }
  }

  /// <summary>A folder of drawings: the files chosen in it, and for a live folder every matching file.</summary>
  public class DxFolder : IDxFolder
  {
    public DxFolder(IDxFileReference folder)
    {
      Folder = folder;
      SelectedFiles = new List<IDxFileReference>();
      UnSelectedFiles = new List<IDxFileReference>();
      WildcardPattern = "*.dwg";
    }

    public IDxFileReference Folder { get; private set; }
    public List<IDxFileReference> SelectedFiles { get; set; }
    public List<IDxFileReference> UnSelectedFiles { get; set; }
    public string WildcardPattern { get; set; }
    public bool IncludeSubFolders { get; set; }
    public bool UsingWildcard { get; set; }
    public bool LiveFolder { get; set; }

    /// <summary>The folder's drawings: the selected ones, plus (live folder) the matching files not unselected,
    /// which join the selected ones so that their times are kept like theirs. rootdir is a folder or a file in it.</summary>
    internal List<IDxFileReference> GetFiles(string rootdir)
    {
      if (File.Exists(rootdir))
        rootdir = System.IO.Path.GetDirectoryName(rootdir);
      List<IDxFileReference> files = new List<IDxFileReference>(SelectedFiles);
      if (!LiveFolder)
        return files;
      string dir = Folder.Resolve(rootdir);
      if (!Directory.Exists(dir))
        return files;
      HashSet<string> known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      foreach (IDxFileReference f in SelectedFiles)
        known.Add(f.Resolve(rootdir));
      foreach (IDxFileReference f in UnSelectedFiles)
        known.Add(f.Resolve(rootdir));
      string pattern = UsingWildcard && !String.IsNullOrEmpty(WildcardPattern) ? WildcardPattern : "*.dwg";
      SearchOption opt = IncludeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
      foreach (string file in Directory.GetFiles(dir, pattern, opt))
      {
        if (known.Add(System.IO.Path.GetFullPath(file)))
          SelectedFiles.Add(new DxFileReference(System.IO.Path.GetFullPath(file), DateTime.MinValue));
      }
      return new List<IDxFileReference>(SelectedFiles);
    }

    public IEnumerator<FileInfo> GetEnumerator(string rootdir)
    {
      foreach (IDxFileReference f in GetFiles(rootdir))
        yield return new FileInfo(f.Resolve(rootdir));
    }
  }

  /// <summary>The drawings of an extraction: single files, folders, and the xrefs met in them.</summary>
  public class DxFileList : IDxFileList
  {
    private List<IDxFolder> m_folders = new List<IDxFolder>();
    private List<IDxFileReference> m_files = new List<IDxFileReference>();
    private List<IDxFileReference> m_xrefs = new List<IDxFileReference>();

    public IDxFolder[] Folders { get { return m_folders.ToArray(); } }
    public IDxFileReference[] Files { get { return m_files.ToArray(); } }
    public IDxFileReference[] XrefFiles { get { return m_xrefs.ToArray(); } }

    public void AddFolder(IDxFolder folder) { m_folders.Add(folder); }
    public void RemoveFolder(IDxFolder folder) { m_folders.Remove(folder); }
    public void AddFile(IDxFileReference fileref) { m_files.Add(fileref); }
    public void RemoveFile(IDxFileReference fileref) { m_files.Remove(fileref); }
    public void AddXrefFile(IDxFileReference fileref) { m_xrefs.Add(fileref); }

    /// <summary>Every drawing of the list (files, then each folder's), xrefs not included.</summary>
    public List<IDxFileReference> GetAllFiles(string rootdir)
    {
      List<IDxFileReference> all = new List<IDxFileReference>(m_files);
      foreach (IDxFolder folder in m_folders)
      {
        DxFolder f = folder as DxFolder;
        all.AddRange(f != null ? f.GetFiles(rootdir) : folder.SelectedFiles);
      }
      return all;
    }

    public IEnumerator<FileInfo> GetEnumerator(string rootdir)
    {
      foreach (IDxFileReference f in GetAllFiles(rootdir))
        yield return new FileInfo(f.Resolve(rootdir));
    }
  }
}
