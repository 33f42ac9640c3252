/*
 * Pairs a definition type and a reference type with a display name and a file-dialog filter
 * string. The filter is either built from a list of extensions or read unchanged from localized
 * resources by string id. All values are fixed at construction and exposed only through getters.
 */
using System;
using System.Text;

namespace Autodesk.AutoCAD.Underlay
{
    class UnderlayFileDescriptor
    {
        private Type m_definitionType;
        private Type m_referenceType;
        private string m_fileFilter;
        private string m_displayName;

        public Type DefinitionType
        {
            get
            {
                return m_definitionType;
            }
        }

        public Type ReferenceType
        {
            get
            {
                return m_referenceType;
            }
        }

        public string FileFilter
        {
            get
            {
                return m_fileFilter;
            }
        }

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
        }

        public UnderlayFileDescriptor(Type definitionType, Type referenceType, string displayName, string[] supportedExtensions)
        {
            m_definitionType = definitionType;
            m_referenceType = referenceType;
            m_displayName = displayName;
            // With displayName "Doc" and extensions {"a","b"} the result is "Doc|*.a;*.b||*.*".
            // With an empty array the display name is never added, and the filter is just "||*.*".
            string tmpStr = "";
            foreach (string extName in supportedExtensions)
            {
                // The display name and "|" come first, each extension becomes a "*.ext" pattern
                // joined by ';', and a trailing "||*.*" pair is appended, so the pipe-separated
                // parts alternate between description and pattern.
                tmpStr += (tmpStr.Length == 0 ? displayName + "|" : ";") + "*." + extName;
            }
            tmpStr += "||*.*";
            m_fileFilter = tmpStr;
        }

        public UnderlayFileDescriptor(Type definitionType, Type referenceType, 
            string displayName, string filterStringId)
        {
            m_definitionType = definitionType;
            m_referenceType = referenceType;
            m_displayName = displayName;

            // The resource text becomes the whole filter, with no extension patterns or trailing
            // catch-all added.
            string tmpStr = LocalResources.GetString(filterStringId);
            m_fileFilter = tmpStr;
        }
    }
}
