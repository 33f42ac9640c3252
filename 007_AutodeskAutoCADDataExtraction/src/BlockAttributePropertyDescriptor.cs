/*
 * Exposes the attributes of a block reference as string properties that data extraction can read.
 * Init registers a per-instance provider on BlockReference once. For each block, the provider
 * makes one descriptor per attribute reference and then one per constant attribute definition of
 * the block definition. It names them through GenerateUniqueTagName, so repeated tags get "(1)",
 * "(2)" suffixes. Descriptors keep only that unique name, so each GetValue repeats the same walk,
 * filters and order with a fresh tag list to find which attribute the name belongs to. Changing
 * the walk in one place without the others breaks the match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.AutoCAD.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using AttributeCollection = Autodesk.AutoCAD.DatabaseServices.AttributeCollection;

namespace Autodesk.AutoCAD.DataExtraction
{
    class BlockAttributePropertyProvider : IPropertyProvider
    {
        /// <summary>
        /// Set by Init so the provider is added to the BlockReference type descriptor only once.
        /// </summary>
        static bool m_initialized = false;

        #region IPropertyProvider

        /// <summary>
        /// Returns a list of properties for the block reference object.
        /// </summary>
        /// <param name="instance"> a valid instance reference the block reference </param>
        /// <returns> the list of properties for the given instance </returns>
        public PropertyDescriptorCollection GetProperties(Object instance)
        {
            // A null instance gets an empty collection, while an instance that is not a block
            // reference throws.
            if (instance == null)
                return new PropertyDescriptorCollection(new PropertyDescriptor[] { });

            if (!(instance is BlockReference))
                throw new System.ArgumentException("Instance is not a block reference.");

            BlockReference blockRef = instance as BlockReference;

            using (ReadOnlyTransaction rot = new ReadOnlyTransaction(blockRef.Database))
            {
                AttributeCollection attribCollection = blockRef.AttributeCollection;
                // A pre-allocated List is small enough to not consider disposing.
                List<PropertyDescriptor> properties = new List<PropertyDescriptor>(attribCollection.Count);
                // Names handed out so far for this block. Both loops share it, so constant
                // definitions are numbered after all attribute references.
                List<string> tags = new List<string>(attribCollection.Count);
                foreach (ObjectId attribId in attribCollection)
                {
                    // Invalid or erased ids are skipped without taking a name. Both GetValue
                    // methods skip the same ids, so the suffixes stay aligned.
                    if (!attribId.IsValid || attribId.IsErased || attribId.IsEffectivelyErased)
                        continue;
                    // Objects that are not AttributeReference are skipped the same way and take no
                    // name.
                    AttributeReference attRef = rot.GetObject(attribId) as AttributeReference;
                    if (attRef == null)
                        continue;
                    string uniqueTag = BlockAttributePropertyProvider.GenerateUniqueTagName(attRef.Tag, tags);
                    properties.Add(new BlockAttributePropertyDescriptor(uniqueTag));
                }
                // Constant definitions are read from the block definition rather than from the
                // reference's attribute collection. They get their own descriptor type, which
                // reads the value from the definition.
                using (BlockTableRecord btr = (BlockTableRecord)rot.GetObject(blockRef.BlockTableRecord))
                {
                    foreach (ObjectId entId in btr)
                    {
                        if (!entId.IsValid || entId.IsErased || entId.IsEffectivelyErased)
                            continue;

                        using (Entity ent = (Entity)rot.GetObject(entId))
                        {
                            AttributeDefinition attDef = ent as AttributeDefinition;
                            // Only constant definitions add a descriptor here; other definitions
                            // add nothing and take no name.
                            if (attDef != null && attDef.Constant)
                            {
                                string uniqueTag = BlockAttributePropertyProvider.GenerateUniqueTagName(attDef.Tag, tags);
                                properties.Add(new ConstBlockAttributePropertyDescriptor(uniqueTag));
                            }
                        }
                    }
                }
                return new PropertyDescriptorCollection(properties.ToArray());
            }
        }

        /// <summary>
        /// Returns baseTag if unused, otherwise baseTag with the first free "(n)" suffix counting
        /// from 1, and records the result in tags, which the caller owns. Example: with tags empty,
        /// three calls with "NAME" return "NAME", "NAME(1)", "NAME(2)". If a literal tag "NAME(1)"
        /// was registered first, the second "NAME" becomes "NAME(2)". The result depends on call
        /// order, so callers must pass tags in the same order each time.
        /// </summary>
        internal static string GenerateUniqueTagName(string baseTag, List<string> tags)
        {
            string ret = baseTag;
            int index = 1;
            while (tags.Contains(ret))
                ret = String.Format("{0}({1})", baseTag, index++);
            tags.Add(ret);
            return ret;
        }
        #endregion

        /// <summary>
        /// Initialize the type provider.
        /// </summary>
        public static void Init()
        {
            if (BlockAttributePropertyProvider.m_initialized)
                return;

            // Registering per instance makes GetProperties run for each block, so every block
            // lists its own attributes.
            ITypeDescriptor typeDescriptor = TypeManager.Instance[typeof(Autodesk.AutoCAD.DatabaseServices.BlockReference)];
            typeDescriptor.AddPerInstancePropertyProvider(new BlockAttributePropertyProvider());
            BlockAttributePropertyProvider.m_initialized = true;
        }
    }

    public class BlockAttributePropertyDescriptor : PropertyDescriptorBase<BlockReference, string>
    {
        /// <summary>
        /// Prefix for the descriptor's key, which is this plus the unique tag, e.g.
        /// "BlockReferenceAttribute.NAME(1)". DisplayName shows only the tag.
        /// </summary>
        const string kKey = "BlockReferenceAttribute.";
        string m_tag;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tagname"> the tagname to extract data out of. </param>
        public BlockAttributePropertyDescriptor(string tagname)
            : this(tagname, new Attribute[] {})
        {}

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tagname">the tagname to extract data out of. </param>
        /// <param name="att"> the attributes for the property. </param>
        public BlockAttributePropertyDescriptor(string tagname, Attribute[] att)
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
            // A component that is not a block reference yields null here, unlike the provider,
            // which throws.
            if (!(component is BlockReference))
                return null;

            BlockReference blockRef = component as BlockReference;
            using (ReadOnlyTransaction rot = new ReadOnlyTransaction(blockRef.Database))
            {
                AttributeCollection attribCollection = blockRef.AttributeCollection;
                List<string> tags = new List<string>(attribCollection.Count);
                foreach (ObjectId attribId in attribCollection)
                {
                    if (!attribId.IsValid || attribId.IsErased || attribId.IsEffectivelyErased)
                        continue;
                    AttributeReference attRef = rot.GetObject(attribId) as AttributeReference;
                    if (attRef == null)
                        continue;
                    // The name is taken before the visibility check below. Hidden attributes
                    // therefore still use up a suffix exactly as they did in the provider, which
                    // does not skip them.
                    string uniqueTag = BlockAttributePropertyProvider.GenerateUniqueTagName(attRef.Tag, tags);
                    // don't extract properties from invisible attributes in Dynamic Block
                    if (blockRef.IsDynamicBlock && !attRef.Visible)
                        continue;
                    if (uniqueTag == m_tag)
                    {
                        // Multiline attributes return their MText contents; single-line ones
                        // return TextString.
                        return attRef.IsMTextAttribute ? attRef.MTextAttribute.Contents : attRef.TextString;
                    }
                }
            }
            // Null when no visible attribute carries this name, for example after the block's
            // attributes changed since the provider ran.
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
                // The unique tag including any suffix, so duplicate tags appear as separate
                // columns.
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

    /// <summary>
    /// Reads the text of a constant attribute definition from the block definition, because the
    /// provider found it there rather than among the block's attribute references.
    /// </summary>
    class ConstBlockAttributePropertyDescriptor : BlockAttributePropertyDescriptor
    {
        public ConstBlockAttributePropertyDescriptor(string tagname)
            : this(tagname, new Attribute[] { })
        { }
        public ConstBlockAttributePropertyDescriptor(string tagname, Attribute[] att)
            : base(tagname, att) { }

        public override object GetValue(object component)
        {
            if (!(component is BlockReference))
                return null;

            BlockReference blockRef = component as BlockReference;
            using (ReadOnlyTransaction rot = new ReadOnlyTransaction(blockRef.Database))
            {
                AttributeCollection attribCollection = blockRef.AttributeCollection;
                List<string> tags = new List<string>(attribCollection.Count);
                foreach (ObjectId attribId in attribCollection)
                {
                    if (!attribId.IsValid || attribId.IsErased || attribId.IsEffectivelyErased)
                        continue;

                    AttributeReference attRef = rot.GetObject(attribId) as AttributeReference;
                    // Reference tags are registered only to use up names in the provider's order;
                    // the results are discarded.
                    if (attRef != null)
                        BlockAttributePropertyProvider.GenerateUniqueTagName(attRef.Tag, tags);
                }

                using (BlockTableRecord btr = (BlockTableRecord)rot.GetObject(blockRef.BlockTableRecord))
                {
                    foreach (ObjectId entId in btr)
                    {
                        if (!entId.IsValid || entId.IsErased || entId.IsEffectivelyErased)
                            continue;

                        using (Entity ent = (Entity)rot.GetObject(entId))
                        {
                            AttributeDefinition attDef = ent as AttributeDefinition;
                            if (attDef != null && attDef.Constant)
                            {
                                string uniqueTag = BlockAttributePropertyProvider.GenerateUniqueTagName(attDef.Tag, tags);
                                // DisplayName is the unique tag given at construction, so this
                                // matches the definition that received this name from the
                                // provider.
                                if (this.DisplayName == uniqueTag)
                                    return attDef.IsMTextAttributeDefinition ? attDef.MTextAttributeDefinition.Contents : attDef.TextString;
                            }
                        }
                    }
                }
            }
            // Null when no constant definition now holds that name.
            return null;
        }
    }

}
