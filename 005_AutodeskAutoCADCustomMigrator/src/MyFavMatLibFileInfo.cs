/*
 * Builds a favorites library record from a file path and collects its dependency files. A null
 * resolver keeps only the dependencies that exist on disk.
 */
using System;
using MaterialLibraryParser;

namespace Autodesk.AutoCAD.CustomMigrator
{
    [Serializable()]
    public class MyFavMatLibFileInfo : MatLibFileInfo
    {
        public static MyFavMatLibFileInfo CreateFrom(string matLibFile, Func<string,string> fileResolver)
        {
            MyFavMatLibFileInfo info = new MyFavMatLibFileInfo();
            info.Path = matLibFile;
            info.GetDependencyFiles(fileResolver);

            return info;
        }

    }
}
