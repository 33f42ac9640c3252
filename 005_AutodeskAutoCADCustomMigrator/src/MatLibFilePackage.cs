/*
 * Holds the material libraries gathered for migration, serialized by XmlSerializer under a
 * MaterialLibraries root. It contains a list of user libraries and one favorites library, which
 * stays null until set. Lookups by path scan the list in order, compare paths without regard to
 * case and return the first match.
 */
using System;
using System.Collections.Generic;
using MaterialLibraryParser;
using System.Xml.Serialization;

namespace Autodesk.AutoCAD.CustomMigrator
{
    [XmlRoot("MaterialLibraries")]
    public class MatLibFilePackage
    {
        public const string XML_TAG = "MaterialLibraries";

        /// <summary>
        /// A list of user material library files used in this package
        /// </summary>
        public List<UserMatLibFileInfo> UserMaterialLibraries { get; set; }

        /// <summary>
        /// Myfavorites material library file 
        /// </summary>
        public MyFavMatLibFileInfo MyFavMaterialLibrary { get; set; }


        public MatLibFilePackage()
        {
            UserMaterialLibraries = new List<UserMatLibFileInfo>();
        }

        public void AddUserMatLib(UserMatLibFileInfo item)
        {
            UserMaterialLibraries.Add(item);
        }

        public bool Contains(string matLibFile)
        {
            return !(null == GetUserLibraryByPath(matLibFile));
        }

        public UserMatLibFileInfo GetUserLibraryByPath(string matLibFile)
        {
            foreach (UserMatLibFileInfo matLib in UserMaterialLibraries)
            {
                // An entry whose Path is null makes Equals throw a NullReferenceException.
                if (matLib.Path.Equals(matLibFile, StringComparison.InvariantCultureIgnoreCase))
                    return matLib;
            }
            return null;
        }
    }
}
