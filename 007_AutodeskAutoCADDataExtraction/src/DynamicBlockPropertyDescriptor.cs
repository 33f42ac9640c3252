/*
 * Exposes the shown properties of a dynamic block reference as extractable properties. Init
 * registers a per-instance provider on BlockReference once. For each dynamic block, the provider
 * makes one descriptor per property whose Show flag is set, keyed by PropertyName and carrying its
 * units type. Each descriptor finds its property again by name on every read. It keeps the index
 * of its last match between calls, so blocks with the same property order are found on the first
 * probe. The units type decides both PropertyType and the unit attribute added in FillAttributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Autodesk.AutoCAD.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
    class DynamicBlockPropertyProvider : IPropertyProvider
    {
        static bool m_initialized = false;

        #region IPropertyProvider

        public PropertyDescriptorCollection GetProperties(Object instance)
        {
            PropertyDescriptorCollection properties = new PropertyDescriptorCollection(new PropertyDescriptor[] { });

            if (instance == null)
                return properties;

            // Null gives an empty collection and a non-block throws. A block that is not dynamic,
            // or that has no dynamic property collection, also gives an empty collection.
            if (!(instance is BlockReference))
                throw new System.ArgumentException("Instance is not a block reference.");

            BlockReference blockRef = instance as BlockReference;
            if (!blockRef.IsDynamicBlock)
                return properties;

            // The collection is disposed when the method returns, including the early return when
            // it is null.
            using (DynamicBlockReferencePropertyCollection dynamicProperties = blockRef.DynamicBlockReferencePropertyCollection)
            {
                if (dynamicProperties == null)
                    return properties;
                List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>(dynamicProperties.Count);
                    foreach (DynamicBlockReferenceProperty property in dynamicProperties)
                {
                    // Properties with Show off get no descriptor, and GetValue also returns null
                    // for them.
                    if (!property.Show)
                        continue;

                    propertyDescriptors.Add(new DynamicBlockPropertyDescriptor(
                        property.PropertyName, property.UnitsType ));
                }
                return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
            }
        }

        #endregion

        /// <summary>
        /// Initialize the type provider.
        /// </summary>
        public static void Init()
        {
            if (m_initialized)
                return;

            ITypeDescriptor typeDescriptor = TypeManager.Instance[typeof(Autodesk.AutoCAD.DatabaseServices.BlockReference)];
            typeDescriptor.AddPerInstancePropertyProvider(new DynamicBlockPropertyProvider());
            m_initialized = true;
        }
    }

    public class DynamicBlockPropertyDescriptor : PropertyDescriptorBase<BlockReference, string>
    {
        /// <summary>
        /// Key prefix: the key is this plus the property name, while DisplayName shows the name
        /// alone.
        /// </summary>
        const string kKey = "BlockReferenceDynamicProperty.";
        string m_name;
        DynamicBlockReferencePropertyUnitsType m_type;
        /// <summary>
        /// Index in the property collection where this descriptor last found its name. It starts at
        /// 0, persists across calls and components, and is reset when it runs past the end.
        /// </summary>
        private int m_lastIndex;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"> Property name.</param>
        /// <param name="dtype"> Data type of the property.</param>
        public DynamicBlockPropertyDescriptor(string name, DynamicBlockReferencePropertyUnitsType dtype)
            : this(name, dtype, new Attribute[] { })
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"> Property name.</param>
        /// <param name="dtype"> Data type of the property.</param>
        /// <param name="att"> Attributes of the property.</param>
        public DynamicBlockPropertyDescriptor(string name, DynamicBlockReferencePropertyUnitsType dtype, Attribute[] att)
            : base(kKey + name, att)
        {
            m_name = name;
            m_type = dtype;
        }

        /// <summary>
        /// Returns the property value for the requested component.
        /// Instead of looping thru the dynamic property collection from scratch each time, 
        /// the function is optmize to start start from the next item following the last one found.
        /// </summary>
        /// <param name="component">Component to extract properties from.</param>
        /// <returns>Properties of the component.</returns>
        public override object GetValue(object component)
        {
            if (!(component is BlockReference))
                return null;

            BlockReference blockRef = component as BlockReference;
            if (!blockRef.IsDynamicBlock)
                return null;

            using (DynamicBlockReferencePropertyCollection dynamicProperties = blockRef.DynamicBlockReferencePropertyCollection)
            {
                if (dynamicProperties == null)
                    return null;

                int count = dynamicProperties.Count;
                int i = 0;
                DynamicBlockReferenceProperty property;
                // At most count probes are made, starting at m_lastIndex and wrapping to 0, so a
                // missing name costs one full lap and returns null. Example with names A, B, C, D,
                // m_name B and m_lastIndex 3: probe 3 finds D and the index becomes 4. It then
                // wraps to 0 and A does not match. Probe 1 then finds B and leaves m_lastIndex at
                // 1 for the next call.
                while (i++ < count )
                {
                    // This also covers a block with fewer properties than the block read before
                    // it.
                    if (m_lastIndex >= count)
                        m_lastIndex = 0;
                    property = dynamicProperties[m_lastIndex];
                    if (property.PropertyName == m_name)
                        return property.Show && property.VisibleInCurrentVisibilityState ? property.Value : null;
                    m_lastIndex++;
                }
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
        /// Returns the Display name for the block attribute, which is the Tag value.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Returns where to display the dynamic block property in the AttributeEditor's category name.
        /// </summary>
        public override string Category
        {
            get
            {
                return LocalResources.GetString("DynamicCategoryName");
            }
        }

        /// <summary>
        /// Determine the type of the property.
        /// </summary>
        public override System.Type PropertyType
        {
            get
            {
                // Angular, distance and area values are reported as double and unitless ones as
                // string. Any other units type falls back to the base class type.
                switch (m_type)
                {
                    case DynamicBlockReferencePropertyUnitsType.Angular:
                    case DynamicBlockReferencePropertyUnitsType.Distance:
                    case DynamicBlockReferencePropertyUnitsType.Area:
                        return typeof(double);

                    case DynamicBlockReferencePropertyUnitsType.NoUnits:
                        return typeof(string);
                    default:
                        break;
                }
                return base.PropertyType;
            }
        }

        /// <summary>
        /// Adds a UnitTypeAttribute after the base attributes, so consumers can format the value by
        /// its unit; angles use AngleNotTransformed.
        /// </summary>
        protected override void FillAttributes(System.Collections.IList attributeList)
        {
            UnitTypeAttribute att;
            switch (m_type)
            {
                case DynamicBlockReferencePropertyUnitsType.Angular:
                    att = new UnitTypeAttribute(UnitType.AngleNotTransformed);
                    break;
                case DynamicBlockReferencePropertyUnitsType.Area:
                    att = new UnitTypeAttribute(UnitType.Area);
                    break;
                case DynamicBlockReferencePropertyUnitsType.Distance:
                    att = new UnitTypeAttribute(UnitType.Distance);
                    break;
                case DynamicBlockReferencePropertyUnitsType.NoUnits:
                    att = new UnitTypeAttribute(UnitType.Unitless);
                    break;
                default:
                    {
                        // An unexpected units type asserts in debug builds and is otherwise
                        // treated as unitless.
                        Debug.Assert(false);
                        att = new UnitTypeAttribute(UnitType.Unitless);
                    }
                    break;
            }

            base.FillAttributes(attributeList);
            attributeList.Add(att);
        }
    }
}
