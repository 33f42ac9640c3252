/*
 * Record for a library a user added, with its display name and the profiles that list it.
 * CreateFrom starts the profile list with the one given profile and collects dependency files.
 * CopyProperties adds the name and profiles to the base copy used by Clone.
 */
using System;
using MaterialLibraryParser;
using System.Xml.Serialization;
using System.Collections.Specialized;

namespace Autodesk.AutoCAD.CustomMigrator
{
    [Serializable()]
    public class UserMatLibFileInfo : MatLibFileInfo
    {
        public string Name { get; set; }
        public StringCollection Profiles { get; set; }

        public UserMatLibFileInfo()
            : base()
        {
            Profiles = new StringCollection();
        }

        public static UserMatLibFileInfo CreateFrom(UserMatLibEntry entry, string profileName, Func<string, string> fileResolver)
        {
            UserMatLibFileInfo info = new UserMatLibFileInfo();
            info.Path = entry.Path;
            info.Name = entry.Name;
            info.Profiles.Add(profileName);
            info.GetDependencyFiles(fileResolver);

            return info;
        }

        protected override void CopyProperties(MatLibFileInfo lib)
        {
            base.CopyProperties(lib);
            // Clone always passes an object of the same runtime type, so this cast succeeds there.
            UserMatLibFileInfo userLib = lib as UserMatLibFileInfo;
            this.Name = userLib.Name;
            foreach (string profile in userLib.Profiles)
                this.Profiles.Add(profile);
        }
    }
}
