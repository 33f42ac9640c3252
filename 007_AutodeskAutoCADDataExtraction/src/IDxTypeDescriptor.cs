/*
 * Describes a discovered object type. It has global and display names, its property descriptors as
 * an array and as a string-keyed map, an in-use flag, and an optional type. CreateCopy can copy
 * the whole descriptor or only the properties with the given global names.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DataExtraction
{
	public interface IDxTypeDescriptor
	{
		string GlobalName{ get;}
		string DisplayName { get; set;}
		IDxPropertyDescriptor[] Properties{ get;}
        Dictionary<string, IDxPropertyDescriptor> PropertyMap { get;}
		void AddProperties(DatabaseWrapper dbw);
        void AddProperty(IDxPropertyDescriptor prop);
        void RemoveProperty(IDxPropertyDescriptor prop);
		bool HasPerInstanceProperties{ get;}
		bool IsInUse {get; set;}
		Type Type { get;}

		IDxTypeDescriptor CreateCopy(List<string> propGlobalNames);
		IDxTypeDescriptor CreateCopy();
	}
}
