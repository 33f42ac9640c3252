/*
 * Lists the files under a folder tree whose names match a search pattern and whose last write time
 * is later than a given moment. It walks depth first and adds each folder's files before it visits
 * the subfolders.
 */
using System;
using System.IO;
using System.Collections.Specialized;

namespace Autodesk.AutoCAD.CustomMigrator
{
	public class EditedFileLister
	{
		protected EditedFileLister() {}

		public static StringCollection GetFileList( string sBasePath, string sSearchPattern, DateTime dtSince )
		{
			StringCollection colFileNames = new StringCollection();

			GetFiles(sBasePath, sSearchPattern, dtSince, colFileNames);

			return colFileNames;
		}

		private static void GetFiles(string sPath, string sSearchPattern, DateTime dtSince, StringCollection collFileNames)
		{
			string[] sFileNames = Directory.GetFiles(sPath, sSearchPattern);

			foreach ( string s in sFileNames )
			{
				// The time must be strictly later, so a file written exactly at dtSince is left
				// out.
				if ( DateTime.Compare( File.GetLastWriteTime(s), dtSince ) > 0 )
					collFileNames.Add( s );
			}

			sFileNames = Directory.GetDirectories( sPath );

			foreach ( string s in sFileNames )
				GetFiles( s, sSearchPattern, dtSince, collFileNames );
		}
	}
}
