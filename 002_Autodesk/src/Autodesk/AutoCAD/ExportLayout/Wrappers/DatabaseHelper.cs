/*
 * Exposes database settings and class checks through native calls. An instance caches the
 * database's native pointer once, and each property forwards its get and set to a Module1
 * function, with setters passing the status to Interop.Check. The static members need no instance:
 * SetPlotStyleMode takes a database directly, and IsCustomObject filters custom objects by their
 * runtime class.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ExportLayout.Wrappers
{
    public sealed class DatabaseHelper
    {
        private unsafe AcDbDatabase* _acdbDatabase;

        public unsafe DatabaseHelper(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            if (db == null)
                throw new ArgumentNullException();
            // Only the raw pointer is kept, so the Database must outlive this helper and stay
            // undisposed while the helper is used.
            _acdbDatabase = (AcDbDatabase*)db.UnmanagedObject.ToPointer();
        }

        public unsafe int CDynDisplayMode
        {
            get
            {
                return Module1.DbGetCDynDisplayMode(_acdbDatabase);
            }
            set
            {
                // The int is narrowed to short with no range check, so a value outside the short
                // range wraps; for example, 70000 becomes 4464.
                Interop.Check((int)Module1.DbSetCDynDisplayMode(_acdbDatabase, (short)value));
            }
        }

        public unsafe bool GeoMarkerVisibility
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return Module1.DbGetGeoMarkerVisibility(_acdbDatabase);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Interop.Check((int)Module1.DbSetGeoMarkerVisibility(_acdbDatabase, value));
            }
        }

        public unsafe double Mleaderscale
        {
            get
            {
                return Module1.DbGetMLeaderScale(_acdbDatabase);
            }
            set
            {
                Interop.Check((int)Module1.DbSetMLeaderScale(_acdbDatabase, value));
            }
        }

        public unsafe int PreviewType
        {
            get
            {
                return Module1.DbGetPreviewType(_acdbDatabase);
            }
            set
            {
                Interop.Check((int)Module1.DbSetPreviewType(_acdbDatabase, (short)value));
            }
        }

        public static unsafe void SetPlotStyleMode(Autodesk.AutoCAD.DatabaseServices.Database mgdb, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (mgdb == null)
                throw new ArgumentNullException();

            AcDbDatabase* pDb;
            var p = mgdb.UnmanagedObject;
            pDb = (AcDbDatabase*)p.ToPointer();
            // A null native pointer makes the call do nothing instead of raising an error.
            if (pDb != null)
                Interop.Check((int)Module1.acdbSetPlotStyleMode(pDb, value));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsCustomObject(ObjectId objId)
        {
            // Objects that are not custom objects are rejected before their class is looked up.
            if (!Autodesk.AutoCAD.DatabaseServices.DBObject.IsCustomObject(objId))
                return false;

            var rxc = objId.ObjectClass;
            var appName = rxc.AppName;
            var className = rxc.Name;

            return IsCustomClassName(appName, className);
        }

        /// <summary>
        /// Returns true only when the class name matches neither of the two listed class names and
        /// the app name matches none of the listed app names, with every comparison ignoring case.
        /// The app name also must not begin with a double quote followed by WipeOut and a bar.
        /// appName must be non-null once every earlier comparison differs, because StartsWith is
        /// then called on it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static bool IsCustomClassName(string appName, string className)
        {
            // Do checks
            if ((string.Compare(className, "AcDbDimAssoc", true) != 0) &&    // Dimensions are only representation of assoc data on entities
                (string.Compare(className, "AcDbMPolygon", true) != 0) &&
                (string.Compare(appName, "ObjectDBX Classes", true) != 0) &&
                (string.Compare(appName, "ACDB_MLEADERSTYLE_CLASS", true) != 0) &&
                (string.Compare(appName, "ACDB_MLEADER_CLASS", true) != 0) &&
                (string.Compare(appName, "ISM", true) != 0) &&
                // Express Entities:
                (string.Compare(appName, "EXAC_ESW", true) != 0) &&
                (string.Compare(appName, "ATEXT|AutoCAD Express Tool|expresstools@autodesk.com", true) != 0) &&
                (string.Compare(appName, "RText|AutoCAD Express Tool|expresstools@autodesk.com", true) != 0) &&
                (!appName.StartsWith("\"WipeOut|"))
                )
                return true;
            else
                return false;
        }

        // Private methods
        private unsafe AcDbDatabase* GetDatabaseImpObj(Autodesk.AutoCAD.DatabaseServices.Database mgdb)
        {
            
            return (AcDbDatabase*)mgdb.UnmanagedObject.ToPointer();
        }
    }
}
