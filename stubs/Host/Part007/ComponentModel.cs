// Stand-in for the CAD program's object-property type system (its ComponentModel namespace): a registry of
// property descriptors per object class, with properties added by plug-ins and per-instance property providers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Autodesk.AutoCAD.ComponentModel
{
	/// <summary>Gives the properties of one object (such as a block reference's attributes).</summary>
	public interface IPropertyProvider
	{
		PropertyDescriptorCollection GetProperties(object instance);
	}

	/// <summary>The properties of one object class.</summary>
	public interface ITypeDescriptor
	{
		void AddProperty(PropertyDescriptor property);
		void RemoveProperty(PropertyDescriptor property);
		void AddPerInstancePropertyProvider(IPropertyProvider provider);
		/// <summary>The properties of an object of the class: its public properties, the ones added to the class
		/// and its base classes, and (instance given) those of the per-instance providers.</summary>
		PropertyDescriptorCollection GetProperties(object instance);
	}

	/// <summary>The registry: one type descriptor per class.</summary>
	public partial class TypeManager
	{
		static readonly TypeManager instance = new TypeManager();
		readonly Dictionary<Type, ClassDescriptor> types = new Dictionary<Type, ClassDescriptor>();
		public static TypeManager Instance => instance;

		public ITypeDescriptor this[Type type]
		{
			get
			{
				lock (types)
				{
					if (!types.TryGetValue(type, out var d)) types[type] = d = new ClassDescriptor(this, type);
					return d;
				}
			}
		}

		sealed class ClassDescriptor : ITypeDescriptor
		{
			readonly TypeManager manager;
			readonly Type type;
			readonly List<PropertyDescriptor> added = new List<PropertyDescriptor>();
			readonly List<IPropertyProvider> providers = new List<IPropertyProvider>();
			public ClassDescriptor(TypeManager manager, Type type) { this.manager = manager; this.type = type; }
			public void AddProperty(PropertyDescriptor property) { if (!added.Contains(property)) added.Add(property); }
			public void RemoveProperty(PropertyDescriptor property) => added.Remove(property);
			public void AddPerInstancePropertyProvider(IPropertyProvider provider) { if (!providers.Contains(provider)) providers.Add(provider); }

			public PropertyDescriptorCollection GetProperties(object instance)
			{
				var list = new List<PropertyDescriptor>();
				var names = new HashSet<string>();
				foreach (PropertyDescriptor pd in System.ComponentModel.TypeDescriptor.GetProperties(type))
					if (pd.IsBrowsable && names.Add(pd.Name)) list.Add(pd);
				for (var t = type; t != null; t = t.BaseType)
				{
					if (!(manager[t] is ClassDescriptor d)) continue;
					foreach (var pd in d.added) if (names.Add(pd.Name)) list.Add(pd);
					if (instance == null) continue;
					foreach (var p in d.providers)
						foreach (PropertyDescriptor pd in p.GetProperties(instance))
							if (names.Add(pd.Name)) list.Add(pd);
				}
				return new PropertyDescriptorCollection(list.ToArray());
			}
		}
	}

	/// <summary>Base of the host's and plug-ins' property descriptors of a component class TComp with values of TProp.</summary>
	public abstract partial class PropertyDescriptorBase<TComp, TProp> : PropertyDescriptor
	{
		protected PropertyDescriptorBase(string name, Attribute[] attributes) : base(name, attributes) { }
		public override Type ComponentType => typeof(TComp);
		public override bool IsReadOnly => true;
		public override Type PropertyType => typeof(TProp);
		public override bool CanResetValue(object component) => false;
		public override void ResetValue(object component) { }
		public override bool ShouldSerializeValue(object component) => false;
	}
}
