// Stand-in for the CAD program's entities and members that part 007 reads: hyperlinks of entities, block
// attributes (references and definitions, single-line or multiline), dynamic block properties, multileaders
// with block content, and multiline text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public partial class HyperLink
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string SubLocation { get; set; }
		/// <summary>The description when there is one, else the address.</summary>
		public string DisplayString => string.IsNullOrEmpty(Description) ? Name : Description;
	}

	public partial class HyperLinkCollection : IEnumerable<HyperLink>
	{
		readonly List<HyperLink> list;
		internal HyperLinkCollection(List<HyperLink> list) { this.list = list; }
		public int Count => list.Count;
		public HyperLink this[int index] => list[index];
		public void Add(HyperLink link) => list.Add(link);
		public IEnumerator<HyperLink> GetEnumerator() => list.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public partial class Entity
	{
		List<HyperLink> hyperlinks = new List<HyperLink>();
		public HyperLinkCollection Hyperlinks => new HyperLinkCollection(hyperlinks);
	}

	public partial class MText : Entity
	{
		public string Contents { get; set; } = "";
	}

	public partial class AttributeReference : DBText
	{
		bool isMText;
		public string Tag { get; set; } = "";
		public bool IsMTextAttribute { get => isMText; set => isMText = value; }
		/// <summary>The multiline text of a multiline attribute (its contents are the attribute's text).</summary>
		public MText MTextAttribute { get => new MText { Contents = TextString }; set => TextString = value?.Contents ?? ""; }
	}

	public partial class AttributeDefinition : DBText
	{
		bool isMText;
		public string Tag { get; set; } = "";
		public string Prompt { get; set; } = "";
		public bool Constant { get; set; }
		public bool IsMTextAttributeDefinition { get => isMText; set => isMText = value; }
		public MText MTextAttributeDefinition { get => new MText { Contents = TextString }; set => TextString = value?.Contents ?? ""; }
	}

	/// <summary>The attribute references of a block reference (objects it owns).</summary>
	public partial class AttributeCollection : IEnumerable
	{
		readonly BlockReference owner;
		internal AttributeCollection(BlockReference owner) { this.owner = owner; }
		IEnumerable<ObjectId> Ids => owner.Database == null ? Enumerable.Empty<ObjectId>()
			: owner.Database.ObjectsOwnedBy(owner.ObjectId).OfType<AttributeReference>().Where(a => !a.IsErased).Select(a => a.ObjectId);
		public int Count => Ids.Count();
		public ObjectId AppendAttribute(AttributeReference attribute)
		{
			if (owner.Database == null) throw new AcException(ErrorStatus.NotInDatabase);
			return owner.Database.AddObject(attribute, owner.ObjectId);
		}
		public IEnumerator GetEnumerator() => Ids.ToList().GetEnumerator();
	}

	public enum DynamicBlockReferencePropertyUnitsType { NoUnits = 0, Angular = 1, Distance = 2, Area = 3 }

	/// <summary>A property of a dynamic block reference; a value in units is a number, a unitless one text.</summary>
	public partial class DynamicBlockReferenceProperty
	{
		string text = "";
		double number;
		public string PropertyName { get; set; }
		public DynamicBlockReferencePropertyUnitsType UnitsType { get; set; }
		public bool Show { get; set; } = true;
		public bool VisibleInCurrentVisibilityState { get; set; } = true;
		public object Value
		{
			get => UnitsType == DynamicBlockReferencePropertyUnitsType.NoUnits ? (object)text : number;
			set { if (UnitsType == DynamicBlockReferencePropertyUnitsType.NoUnits) text = Convert.ToString(value); else number = Convert.ToDouble(value); }
		}
	}

	public partial class DynamicBlockReferencePropertyCollection : IEnumerable, IDisposable
	{
		readonly List<DynamicBlockReferenceProperty> list;
		internal DynamicBlockReferencePropertyCollection(List<DynamicBlockReferenceProperty> list) { this.list = list; }
		public int Count => list.Count;
		public DynamicBlockReferenceProperty this[int index] => list[index];
		public IEnumerator GetEnumerator() => list.GetEnumerator();
		public void Dispose() { }
	}

	public partial class BlockReference
	{
		ObjectId dynamicBlockTableRecord;
		List<DynamicBlockReferenceProperty> dynamicProperties = new List<DynamicBlockReferenceProperty>();
		public AttributeCollection AttributeCollection => new AttributeCollection(this);
		/// <summary>The dynamic block this reference shows (an anonymous copy's original), else its own block.</summary>
		public ObjectId DynamicBlockTableRecord { get => dynamicBlockTableRecord.IsNull ? BlockTableRecord : dynamicBlockTableRecord; set => dynamicBlockTableRecord = value; }
		public bool IsDynamicBlock => DynamicBlockTableRecord.IsValid && Database.Lookup(DynamicBlockTableRecord.OldId) is BlockTableRecord b && b.IsDynamicBlock;
		public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection
			=> IsDynamicBlock ? new DynamicBlockReferencePropertyCollection(dynamicProperties) : null;
	}

	public enum ContentType { NoneContent = 0, BlockContent = 1, MTextContent = 2, ToleranceContent = 3 }

	public partial class MLeaderStyle : DBObject
	{
		public string Name { get; set; }
		public ContentType ContentType { get; set; } = ContentType.MTextContent;
	}

	/// <summary>A multileader; with block content it keeps a value for each attribute definition of the block.</summary>
	public partial class MLeader : Entity
	{
		Dictionary<string, string> blockAttributes = new Dictionary<string, string>();
		public ObjectId MLeaderStyle { get; set; }
		public ObjectId BlockContentId { get; set; }
		/// <summary>The attribute of the block content for an attribute definition (its default text unless set).</summary>
		public AttributeReference GetBlockAttribute(ObjectId attributeDefinitionId)
		{
			var def = attributeDefinitionId.GetObject(OpenMode.ForRead) as AttributeDefinition ?? throw new AcException(ErrorStatus.WrongObjectType);
			return new AttributeReference { Tag = def.Tag, TextString = blockAttributes.TryGetValue(def.Handle.ToString(), out var v) ? v : def.TextString, IsMTextAttribute = def.IsMTextAttributeDefinition };
		}
		public void SetBlockAttribute(ObjectId attributeDefinitionId, AttributeReference attribute)
			=> blockAttributes[attributeDefinitionId.Handle.ToString()] = attribute.TextString;
	}
}
