/*
 * Wraps a native dimension-association object, which the Wrapper attribute maps to AcDbDimAssoc,
 * so managed callers can use it. Every member gets the native pointer through GetImpObj and
 * forwards to a matching Module1 function. Most members pass the returned status to Interop.Check,
 * but the AssocFlags setter, RemoveOopsWatcher and UpdateDueToMirror call straight through.
 * Enum-typed members convert by numeric value, so the managed enums must keep the native
 * numbering. The static UpdateAllDimensions works on a whole Database, not on one instance.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DatabaseServices
{
    [Autodesk.AutoCAD.Runtime.Wrapper("AcDbDimAssoc")]
    public class DimensionAssociation : DBObject
    {
        /// <summary>
        /// Reinterprets the handle held by the DBObject base as the native pointer. It is only
        /// usable while that native object exists, and each member reads it again on every call.
        /// </summary>
        internal unsafe AcDbDimAssoc* GetImpObj()
        {
             return (AcDbDimAssoc*)UnmanagedObject.ToPointer();
        }
        /// <summary>
        /// Passes both arguments unchanged to DBObject; this class adds no state of its own.
        /// </summary>
        protected internal DimensionAssociation(IntPtr unmanagedObjPtr, [MarshalAs(UnmanagedType.U1)] bool autoDelete) : base(unmanagedObjPtr, autoDelete)
		{ 
		}

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsAssocFlagSet(DimensionAssociationFlags ptType)
        {
            // The enum is sent as its underlying int, and the native bool comes back marshalled as
            // one byte because of the return attribute.
            var ret = Module1.DimAssocIsFlagSet(GetImpObj(), (int)ptType);
            return ret;
        }

        public unsafe void SetAssocFlag(DimensionAssociationFlags ptType, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            Interop.Check((int)Module1.DimAssocSetFlag(GetImpObj(), (int)ptType, value));
        }

        public unsafe DimensionAssociationFlags AssocFlags
        {
            get
            {
                // Get and set move the whole flag set as one int, unlike IsAssocFlagSet and
                // SetAssocFlag, which each touch a single flag.
                return (DimensionAssociationFlags)Module1.DimAssocGetFlags(GetImpObj());
            }
            set
            {
                Module1.DimAssocSetFlags(GetImpObj(), (int)value);
            }
        }

        public unsafe DimensionAssociationRotatedDimType RotatedDimType
        {
            get
            {
                return (DimensionAssociationRotatedDimType)Module1.DimAssocGetRotatedDimType(GetImpObj());
            }
            set
            {
                // Converted to the native RotatedDimType enum purely by number before the call.
                Interop.Check((int)Module1.DimAssocSetRotatedDimType(GetImpObj(), (AcDbDimAssoc.RotatedDimType)value));
            }
        }

        public unsafe void AddToPointRefReactor()
        {
            Interop.Check((int)Module1.DimAssocAddToPointRefReactor(GetImpObj()));
        }

        public unsafe void AddToDimensionReactor([MarshalAs(UnmanagedType.U1)] bool isAdd)
        {
            Interop.Check((int)Module1.DimAssocAddToDimensionReactor(GetImpObj(), isAdd));
        }

        /// <summary>
        /// ptType is a plain int here, not a DimensionAssociationFlags value, and is passed through
        /// unchanged.
        /// </summary>
        public unsafe void RemovePointRef(int ptType)
        {
            Interop.Check((int)Module1.DimAssocRemovePointRef(GetImpObj(), ptType));
        }

        public unsafe void UpdateDimension([MarshalAs(UnmanagedType.U1)] bool update, [MarshalAs(UnmanagedType.U1)] bool skipReactors)
        {
            Interop.Check((int)Module1.DimAssocUpdateDimension(GetImpObj(), update, skipReactors));
        }

        public unsafe void RemoveAssociativity([MarshalAs(UnmanagedType.U1)] bool force)
        {
            Interop.Check((int)Module1.DimAssocRemoveAssociativity(GetImpObj(), force));
        }

        public unsafe bool IsTransSpatial
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                var ret = Module1.DimAssocIsTransSpatial(GetImpObj());
                return ret;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Interop.Check((int)Module1.DimAssocSetTransSpatial(GetImpObj(), value));
            }
        }

        public unsafe void StartCmdWatcher()
        {
            Interop.Check((int)Module1.DimAssocStartCmdWatcher(GetImpObj()));
        }

        public unsafe void StartOopsWatcher([MarshalAs(UnmanagedType.U1)] bool bAddAll)
        {
            Interop.Check((int)Module1.DimAssocStartOopsWatcher(GetImpObj(), bAddAll));
        }

        public unsafe void RemoveOopsWatcher()
        {
            Module1.DimAssocRemoveOopsWatcher(GetImpObj());
        }

        public unsafe void RestoreAssocFromOopsWatcher()
        {
            Interop.Check((int)Module1.DimAssocRestoreAssocFromOopsWatcher(GetImpObj()));
        }

        public unsafe bool HasOopsWatcher
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                var ret = Module1.DimAssocHasOopsWatcher(GetImpObj());
                return ret;
            }
        }

        public unsafe bool IsAllGeomErased
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                var ret = Module1.DimAssocIsAllGeomErased(GetImpObj());
                return ret;
            }
        }

        public unsafe void UpdateFillet(ObjectIdCollection ids)
        {
            // The collection is passed as its native pointer, so ids must not be null and must not
            // be disposed before the call returns.
            Interop.Check((int)Module1.DimAssocUpdateFillet(GetImpObj(), (NativeObjectIdCollection*)ids.UnmanagedObject.ToPointer()));
        }

        public unsafe void UpdateAssociativity(ObjectIdCollection ids)
        {
            Interop.Check((int)Module1.DimAssocUpdateAssociativity(GetImpObj(), (NativeObjectIdCollection*)ids.UnmanagedObject.ToPointer()));
        }

        public unsafe void UpdateXrefSubentPath()
        {
            Interop.Check((int)Module1.DimAssocUpdateXrefSubentPath(GetImpObj()));
        }

        public unsafe void UpdateDueToMirror([MarshalAs(UnmanagedType.U1)] bool wasInMirror)
        {
            Module1.DimAssocUpdateDueToMirror(GetImpObj(), wasInMirror);
        }

        public static int MaxPointRefs = 4;

        public static unsafe void UpdateAllDimensions(Database db)
        {
            // Works on the database's native object; a null db fails with NullReferenceException
            // when UnmanagedObject is read.
            Interop.Check((int)Module1.acdbUpdateAllDimensions((AcDbDatabase*)db.UnmanagedObject.ToPointer()));
        }
    }
}
