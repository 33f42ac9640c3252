/*
 * Contracts for choosing the drawing files to read. A file list holds folders, single file
 * references and xref files. Each folder adds wildcard and subfolder options and keeps selected
 * and unselected file lists. Both the list and each folder enumerate FileInfo objects for a given
 * root directory, and GetAllFiles returns file references for that same root.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;

using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.DataExtraction
{
	/// <summary>
	/// IDxFileList encapsulates a list of files and folders.
	/// </summary>
    public interface IDxFileList
	{
		IEnumerator<System.IO.FileInfo> GetEnumerator(string rootdir);

		void AddFolder(IDxFolder folder);
		void RemoveFolder(IDxFolder folder);
		void AddFile(IDxFileReference fileref);
		void RemoveFile(IDxFileReference fileref);

		List<IDxFileReference> GetAllFiles(string rootdir);

		IDxFolder[] Folders {get;}
		IDxFileReference[] Files {get;}

		/// <summary>
		/// Xref files are added and read through their own members, apart from Files.
		/// </summary>
		void AddXrefFile(IDxFileReference fileref);
		IDxFileReference[] XrefFiles { get;}
	}

	/// <summary>
	/// A reference to a file, with a last write time and Resolve and Set members that both take a
	/// target string.
	/// </summary>
	public interface IDxFileReference
	{
		DateTime LastWriteTime {  get;set;}
		string Resolve(string target);
		bool Set(string target, string filename);
	}

	public interface IDxFolder
	{
		IEnumerator<System.IO.FileInfo> GetEnumerator(string rootdir);

		IDxFileReference Folder{ get;}
		List<IDxFileReference> SelectedFiles{ get;set;}
		List<IDxFileReference> UnSelectedFiles{ get;set;}
		string WildcardPattern{ get;set;}
		bool IncludeSubFolders{ get;set;}
		bool UsingWildcard{ get;set;}
		bool LiveFolder { get;set;}
	}
}
