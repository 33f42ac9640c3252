/*
 * Adds a type-key column to every database object. Block references get a key built from their
 * readable block name, and all other objects get the full name of their runtime type. Init
 * registers it once on the DBObject type descriptor.
 */
using System;
using System.ComponentModel;
using Autodesk.AutoCAD.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
    internal class ObjectTypeGlobalNamePropertyDescriptor : PropertyDescriptorBase<DBObject, string>
    {
        private static bool m_initialized = false;

        public ObjectTypeGlobalNamePropertyDescriptor()
            : this(new Attribute[] { })
        {
        }

        public ObjectTypeGlobalNamePropertyDescriptor(Attribute[] att)
            : base("AcDxObjectTypeGlobalName", att)
        {
        }

        public override object GetValue(Object component)
        {
            // Block references whose name starts with "*T" skip the block-name key and fall
            // through to the runtime type name.
            if (component is BlockReference)
            {
                BlockReference br = component as BlockReference;
                if (!br.Name.StartsWith("*T"))
                {
                    string blkName = DxUtil.GetHumanReadableBlockName(br);
                    return BlockReferenceTypeDescriptor.GetKeyName(blkName);
                }
            }
            // GetType().ToString() gives the namespace-qualified type name, e.g.
            // "Autodesk.AutoCAD.DatabaseServices.Line" for a line.
            return component.GetType().ToString();
        }

        /// <summary>
        /// we don't need to implement this function as this is a read-only property
        /// </summary>
        /// <param name="component"></param>
        /// <param name="value"></param>
        public override void SetValue(object component, object value)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public override string DisplayName
        {
            get
            {
                // Uses the same column title resource as ObjectTypeNamePropertyDescriptor; the two
                // differ by key and by the value they return.
                return LocalResources.GetString("ObjectTypeColumnName");
            }
        }

        public override string Category
        {
            get
            {
                // Put this property into the General group.
                return Autodesk.AutoCAD.DataExtraction.DxPropertyDescriptor.GetGeneralCategoryDisplayName();
            }
        }

        static public void Init()
        {
            if (ObjectTypeGlobalNamePropertyDescriptor.m_initialized)
                return;

            ITypeDescriptor typeDescriptor = TypeManager.Instance[typeof(Autodesk.AutoCAD.DatabaseServices.DBObject)];
            // AddProperty attaches one shared descriptor to the DBObject type, and the flag makes
            // repeated Init calls do nothing.
            typeDescriptor.AddProperty(new ObjectTypeGlobalNamePropertyDescriptor());
            ObjectTypeGlobalNamePropertyDescriptor.m_initialized = true;
        }
    }
}
