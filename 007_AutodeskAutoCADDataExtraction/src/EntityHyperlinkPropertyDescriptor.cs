/*
 * Adds one read-only column to every entity that shows the display string of its first hyperlink.
 * Init registers it once on the Entity type descriptor.
 */
using System;
using System.ComponentModel;
using Autodesk.AutoCAD.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.DataExtraction
{
    internal class EntityHyperlinkPropertyDescriptor : PropertyDescriptorBase<Entity, string>
    {
        static bool m_initialized = false;

        public EntityHyperlinkPropertyDescriptor() : this(new Attribute[] {})
        {}

        /// <summary>
        /// The key passed to the base is fixed, since one descriptor serves all entities.
        /// </summary>
        public EntityHyperlinkPropertyDescriptor(Attribute[] att) : base("AcDxEntityHyperlink", att)
        {}

        public override object GetValue(Object component)
        {
           Entity ent = component as Entity;
           // A component that is not an Entity yields an empty string.
           if (!DebugUtil.Verify(ent != null))
           {
              return "";
           }
           HyperLinkCollection hyperCollection = ent.Hyperlinks;
           // Entities without hyperlinks also yield an empty string rather than null, so the cell
           // stays blank.
           if (hyperCollection.Count == 0)
           {
              return "";
           }
           
           // Only the first hyperlink is put into the cell.
           return hyperCollection[0].DisplayString;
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
                return LocalResources.GetString("ObjectHyperlinkColumnName");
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
            if (EntityHyperlinkPropertyDescriptor.m_initialized)
                return;

            ITypeDescriptor typeDescriptor = TypeManager.Instance[typeof(Autodesk.AutoCAD.DatabaseServices.Entity)];
            // AddProperty attaches this one shared descriptor to the Entity type rather than per
            // instance. The flag stops a second copy from being added.
            typeDescriptor.AddProperty(new EntityHyperlinkPropertyDescriptor());
            EntityHyperlinkPropertyDescriptor.m_initialized = true;
        }
    }
}
