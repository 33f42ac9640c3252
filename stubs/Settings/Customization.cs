// Stand-in for the CAD program's customization library (Autodesk.AutoCAD.Customization): the members the
// settings program calls: release numbers of the running release, version/revision values and a string test.
namespace Autodesk.AutoCAD.Customization
{
    public class CustomizationSection
    {
        /// <summary>Release of the customization format this stand-in writes.</summary>
        private const int ReleaseMajor = 20, ReleaseMinor = 0;

        public static int CurrMajorVer = -1;
        public static int CurrMinorVer = -1;

        public CustomizationSection()
        {
            // Opening a customization section fills in the current release, as the callers expect.
            CurrMajorVer = ReleaseMajor;
            CurrMinorVer = ReleaseMinor;
        }
    }

    /// <summary>A compatibility version (major, minor); VersionNone sorts before every real one.</summary>
    public class Version
    {
        public static readonly Version VersionNone = new Version(-1, -1);
        public int Major { get; private set; }
        public int Minor { get; private set; }

        public Version(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public static bool operator >(Version a, Version b)
        {
            return a.Major > b.Major || (a.Major == b.Major && a.Minor > b.Minor);
        }

        public static bool operator <(Version a, Version b)
        {
            return b > a;
        }

        public override string ToString()
        {
            return Major + "." + Minor;
        }
    }

    public class Revision
    {
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Build { get; private set; }

        public Revision(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>The version a file of this revision is compatible with (the build number does not count).</summary>
        public Version Compatibility
        {
            get { return new Version(Major, Minor); }
        }
    }

    public static class Util
    {
        public static bool IsEmpty(string s)
        {
            return s == null || s.Trim().Length == 0;
        }
    }
}

namespace Autodesk.Customization
{
    /// <summary>The settings library imports this namespace of the customization library but uses none of
    /// its types; this marker only makes the namespace exist.</summary>
    public static class NamespaceMarker
    {
    }
}
