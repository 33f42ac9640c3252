using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.AutoCAD.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.DataExtraction
{
    class MLeaderBlockAttributePropertyProvider : IPropertyProvider
    {
        static bool m_initialized = false;

        #region IPropertyProvider

        /// <summary>
        /// Returns a list of properties for the MLeader object.
        /// </summary>
        /// <param name="instance"> a valid instance reference the MLeader </param>
        /// <returns> the list of properties for the given instance </returns>
        public PropertyDescriptorCollection GetProperties(Object instance)
        {
            if (instance == null) 
                return new PropertyDescriptorCollection(new PropertyDescriptor[] {});
            
            if(!(instance is MLeader))
                throw new System.ArgumentException("Instance is not an MLeader.");

            MLeader mLeader = instance as MLeader;
            if (mLeader.BlockContentId.IsNull)
                return new PropertyDescriptorCollection(new PropertyDescriptor[] { });
            using (ReadOnlyTransaction rot = new ReadOnlyTransaction(mLeader.Database))
            {
                using (MLeaderStyle style = (MLeaderStyle)rot.GetObject(mLeader.MLeaderStyle))
                {
                    if (style.ContentType != ContentType.BlockContent)
                        return new PropertyDescriptorCollection(new PropertyDescriptor[] { });
                }
                using (BlockTableRecord blkRec = (BlockTableRecord)rot.GetObject(mLeader.BlockContentId))
                {
                    if (blkRec.HasAttributeDefinitions)
                    {
                         List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
                        foreach (ObjectId blkId in blkRec)
                        {
                            using (DBObject dbObj = rot.GetObject(blkId))
                            {
                                AttributeDefinition attDef = dbObj as AttributeDefinition;
                                if (attDef != null)
                                    properties.Add(new MLeaderBlockAttributePropertyDescriptor(attDef.Tag));
                            }
                        }
                        return new PropertyDescriptorCollection(properties.ToArray());
                    }
                }
            }
            return new PropertyDescriptorCollection(new PropertyDescriptor[] { });
        }
        
        #endregion

        /// <summary>
        /// Initialize the type provider.
        /// </summary>
        public static void Init()
        {
            if (MLeaderBlockAttributePropertyProvider.m_initialized)
                return;

            ITypeDescriptor typeDescriptor = TypeManager.Instance[typeof(Autodesk.AutoCAD.DatabaseServices.MLeader)];
            typeDescriptor.AddPerInstancePropertyProvider(new MLeaderBlockAttributePropertyProvider());
            MLeaderBlockAttributePropertyProvider.m_initialized = true;
        }
    }

    internal class MLeaderBlockAttributePropertyDescriptor : PropertyDescriptorBase<MLeader, string>
    {
        const string kKey = "MLeaderAttribute.";
        string m_tag;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tagname"> the tagname to extract data out of. </param>
        public MLeaderBlockAttributePropertyDescriptor(string tagname)
            : this(tagname, new Attribute[] { })
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tagname">the tagname to extract data out of. </param>
        /// <param name="att"> the attributes for the property. </param>
        public MLeaderBlockAttributePropertyDescriptor(string tagname, Attribute[] att)
            : base(kKey + tagname, att)
        {
            m_tag = tagname;
        }

        /// <summary>
        /// Returns the property value for the requested component.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public override object GetValue(object component)
        {
            if (!(component is MLeader))
                return null;
            try
            {
                MLeader mLeader = component as MLeader;
                using (ReadOnlyTransaction rot = new ReadOnlyTransaction(mLeader.Database))
                {
                    using (MLeaderStyle style = (MLeaderStyle)rot.GetObject(mLeader.MLeaderStyle))
                    {
                        if (style.ContentType != ContentType.BlockContent)
                            return null;
                    }
                    using (BlockTableRecord blkRec = (BlockTableRecord)rot.GetObject(mLeader.BlockContentId))
                    {
                        if (!blkRec.HasAttributeDefinitions)
                            return null;
                        foreach (ObjectId blkId in blkRec)
                        {
                            using (DBObject dbObj = rot.GetObject(blkId))
                            {
                                AttributeDefinition attRef = dbObj as AttributeDefinition;
                                if (attRef == null)
                                    continue;
                                if (attRef.Tag == m_tag)
                                {
                                    AttributeReference attribRef = mLeader.GetBlockAttribute(blkId);

                                    if (attribRef.IsMTextAttribute)
                                        return attribRef.MTextAttribute.Contents;
                                    return attribRef.TextString;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                DebugUtil.Assert(false, e.Message);
                return null;
            }
            return null;
        }

        /// <summary>
        /// This function is unimplemented.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="value"></param>
        public override void SetValue(object component, object value)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns the Display name for the block attribute, which is the Tag value
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return m_tag;
            }
        }

        /// <summary>
        /// Returns where to display the block attribute in the AttributeEditor's category name.
        /// </summary>
        public override string Category
        {
            get
            {
                // by default we'll put this under "Attribute" category name.
                return LocalResources.GetString("AttributeCategoryName");
            }
        }
    }
}
