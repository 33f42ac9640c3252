/*
 * Holds the choices the data extraction wizard keeps: which drawing types to display, the
 * unselected categories, the selected type and property names, and alias maps for type and
 * property names. A new instance starts with the default display options and empty collections.
 * Saving and loading go through ISerializable. GetObjectData writes six named values, and the
 * protected constructor reads them back under the same keys. When a loaded list or dictionary is
 * null, the constructor replaces it with an empty one, so code that reads a freshly loaded
 * instance can iterate without null checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.DataExtraction
{
	/// <summary>
	/// this class is used to store the settings of the wizard
	/// </summary>
	[Serializable()]
	public class WizardSettings : ISerializable
	{
	    /// <summary>
	    /// 1 | 2 | 8 | 16 = 27: every option except BlockWithoutAttribute.
	    /// </summary>
	    private const DisplayOptions m_defaultOptions = 
			DisplayOptions.Block|DisplayOptions.NonBlock|DisplayOptions.DisplayUsedTypesOnly|DisplayOptions.IncludeCurrentDrawing ;

	    private DisplayOptions m_displayOptions;
	    private List<string> m_unselectedCategories;
	    private List<string> m_selectedTypeNames;
	    private List<string> m_selectedPropertyNames;

	    private Dictionary<string, string> m_typeNameAlias;
	    private Dictionary<string, string> m_propertyNameAlias;

		public WizardSettings() {
			m_displayOptions = m_defaultOptions;
			m_unselectedCategories = new List<string>();
			m_selectedTypeNames = new List<string>();
			m_selectedPropertyNames = new List<string>();
            m_typeNameAlias = new Dictionary<string, string>();
            m_propertyNameAlias = new Dictionary<string, string>();
		}

		#region Properties
		public DisplayOptions DisplayOptions {
			get { 
				return m_displayOptions;
			}
			set {
				m_displayOptions = value;
			}
		}

		public List<string> UnselectedCategories {
			get { 
				return m_unselectedCategories;
			}
			// The setters store the given reference as it is, null included; only the
			// deserializing constructor turns null into an empty collection.
			set {
                m_unselectedCategories = value;
			}
		}

		/// <summary>
		/// SelectedTypeNames specifies the type names that users have selected
		/// for data extraction.
		/// </summary>
		public List<string> SelectedTypeNames {
			get { 
				return m_selectedTypeNames;
			}
			set {
                m_selectedTypeNames = value;
			}
		}

		/// <summary>
		/// SelectedPropertyNames specifies the property names that users have selected
		/// for data extraction.
		/// </summary>
		public List<string> SelectedPropertyNames {
			get { 
				return m_selectedPropertyNames;
			}
			set {
                m_selectedPropertyNames = value;
			}
		}

        public Dictionary<string, string> TypeNameAlias {
            get {
                return m_typeNameAlias;
            }
            set {
                m_typeNameAlias = value;
            }
        }

        public Dictionary<string, string> PropertyNameAlias {
            get {
                return m_propertyNameAlias;
            }
            set {
                m_propertyNameAlias = value;
            }
        }

		#endregion

		#region Serializaiton support
		/// <summary>
		/// The serialization formatter calls this constructor when it rebuilds a saved instance.
		/// </summary>
		protected WizardSettings(
			SerializationInfo info,
			StreamingContext context
		) {
			m_displayOptions = SerializationUtil.GetValue<DisplayOptions>("displayOptions", info);
			// This key must match the one written in GetObjectData character for character; if
			// either side changes, saved category choices stop loading.
			m_unselectedCategories = SerializationUtil.GetValue<List<string>>("unselectedCategiries", info);
			m_selectedTypeNames = SerializationUtil.GetValue<List<string>>("selectedTypeNames", info);
			m_selectedPropertyNames = SerializationUtil.GetValue<List<string>>("selectedPropertyNames", info);
            m_typeNameAlias = 
                SerializationUtil.GetValue<Dictionary<string, string>>("typeNameAlias", info);
            m_propertyNameAlias =
                SerializationUtil.GetValue<Dictionary<string, string>>("propertyNameAlias", info);

			// DebugUtil.Verify receives the non-null check; when it returns false, the list is
			// replaced by an empty one.
			if (!DebugUtil.Verify(m_unselectedCategories != null)) {
                m_unselectedCategories = new List<string>();
			}
			if (!DebugUtil.Verify(m_selectedTypeNames != null)) {
                m_selectedTypeNames = new List<string>();
			}

			if (!DebugUtil.Verify(m_selectedPropertyNames != null)) {
                m_selectedPropertyNames = new List<string>();
			}
			
			// The alias dictionaries are null-checked directly rather than through
			// DebugUtil.Verify, but they get the same fallback to an empty instance.
			if (m_typeNameAlias == null) 
			{
			    m_typeNameAlias = new Dictionary<string, string>();	
			}

            if (m_propertyNameAlias == null)
            {
                m_propertyNameAlias = new Dictionary<string, string>();
            }
		}
		/// <summary>
		/// Writes each field under the key the protected constructor reads. The lists and
		/// dictionaries are added as whole objects, so the formatter serializes their contents.
		/// </summary>
		public void GetObjectData(
			SerializationInfo info, StreamingContext context
		) {
			info.AddValue("displayOptions", m_displayOptions);
			info.AddValue("unselectedCategiries", m_unselectedCategories);
			info.AddValue("selectedTypeNames", m_selectedTypeNames);
			info.AddValue("selectedPropertyNames", m_selectedPropertyNames);
			info.AddValue("typeNameAlias", m_typeNameAlias);
			info.AddValue("propertyNameAlias", m_propertyNameAlias);
		}
		#endregion
	}
}
