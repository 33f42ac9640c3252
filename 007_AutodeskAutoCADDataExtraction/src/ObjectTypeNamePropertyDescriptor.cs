/*
 * Adds a readable type column to every database object. Block references show their block name
 * without any path before the last "|", and other objects show the localized name of their type.
 * Init registers it once on the DBObject type descriptor. It sits beside
 * ObjectTypeGlobalNamePropertyDescriptor, which uses the same column title but a different key and
 * value.
 */
using System;
using System.ComponentModel;
using Autodesk.AutoCAD.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
    internal class ObjectTypeNamePropertyDescriptor : PropertyDescriptorBase<DBObject, string>
    {
        static bool m_initialized = false;

        public ObjectTypeNamePropertyDescriptor()
            : this(new Attribute[] { })
        {
        }

        public ObjectTypeNamePropertyDescriptor(Attribute[] att)
            : base("AcDxObjectTypeName", att)
        {
        }

        public override object GetValue(Object component)
        {
            if (component is BlockReference)
            {
                BlockReference br = component as BlockReference;
                // Names starting with "*T" are handled like any other object and show the
                // localized type name.
                if (!br.Name.StartsWith("*T"))
                {
                    string blkName = DxUtil.GetHumanReadableBlockName(br);
                    // Show the simple name instead of the full name that can include the path
                    if (blkName.Contains("|"))
                        blkName = blkName.Substring(blkName.LastIndexOf('|') + 1);
                    return blkName;
                }
            }

            // Objects other than block references get the localized name of their runtime type
            // from DxLocalizedNameHelper.
            return DxLocalizedNameHelper.GetLocalizedTypeName(component.GetType());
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
            if (ObjectTypeNamePropertyDescriptor.m_initialized)
                return;

            ITypeDescriptor typeDescriptor = TypeManager.Instance[typeof(Autodesk.AutoCAD.DatabaseServices.DBObject)];
            // AddProperty attaches one shared descriptor to the DBObject type, and the flag makes
            // repeated Init calls do nothing.
            typeDescriptor.AddProperty(new ObjectTypeNamePropertyDescriptor());
            ObjectTypeNamePropertyDescriptor.m_initialized = true;
        }
    }
}
