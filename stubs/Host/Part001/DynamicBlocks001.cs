// Stand-in for the CAD program's dynamic-block model, as part 001 reads and writes it: a block's
// evaluation graph and its nodes (user, flip and lookup parameters, lookup actions, the block
// properties table), the parameters' property descriptors and value sets, the parameter view of a
// property (IParameter). The lookup action and the block properties table are in LookupAndTable001.cs.
// All state is in fields, so the drawing file keeps it and transactions roll it back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.Internal.DatabaseServices
{
	using Autodesk.AutoCAD.DatabaseServices;

	public enum DwgDataType { DwgNull = 0, DwgReal = 1, DwgInt32 = 2, DwgInt16 = 3, DwgText = 5, DwgHandle = 7 }

	/// <summary>Kind of value a user parameter holds.</summary>
	public enum UserParameterType { Distance, XDistance, YDistance, Angle, Real, Integer, String }

	/// <summary>A block's evaluation graph: its nodes (parameters, actions, tables) by node id. It is owned by the block record.</summary>
	public partial class EvalGraph : DBObject
	{
		List<uint> nodeIds = new List<uint>();
		List<ObjectId> nodeObjects = new List<ObjectId>();
		uint nextNodeId = 1;

		/// <summary>The node ids (uint) of the nodes that are still in the drawing.</summary>
		public Array GetAllNodes()
			=> Enumerable.Range(0, nodeIds.Count).Where(i => db.Lookup(nodeObjects[i].OldId) is DBObject o && !o.IsErased).Select(i => nodeIds[i]).ToArray();

		public DBObject GetNode(uint nodeId, OpenMode mode, Transaction tr)
		{
			int i = nodeIds.IndexOf(nodeId);
			if (i < 0) throw new AcException(ErrorStatus.KeyNotFound, "no node " + nodeId);
			return tr.GetObject(nodeObjects[i], mode);
		}

		/// <summary>Adds an object as a new node of the graph (the graph becomes its owner) and returns its node id.</summary>
		public uint AddNode(DBObject obj)
		{
			if (obj.Database == null) db.AddObject(obj, ObjectId); else obj.OwnerId = ObjectId;
			nodeIds.Add(nextNodeId);
			nodeObjects.Add(obj.ObjectId);
			return nextNodeId++;
		}

		/// <summary>The node id of an object of the graph, 0 when it is none.</summary>
		public uint GetNodeId(ObjectId id)
		{
			int i = nodeObjects.IndexOf(id);
			return i < 0 ? 0 : nodeIds[i];
		}

		/// <summary>The graph of a block (created when asked).</summary>
		public static EvalGraph OfBlock(ObjectId blockId, bool create)
		{
			var db = blockId.Database;
			var g = db.ObjectsOwnedBy(blockId).OfType<EvalGraph>().FirstOrDefault(x => !x.IsErased);
			if (g == null && create) { g = new EvalGraph(); db.AddObject(g, blockId); }
			return g;
		}
	}

	/// <summary>One property of a block parameter as the block authoring tools see it.</summary>
	public partial class BlockParameterPropertyDescriptor
	{
		public string PropertyName { get; internal set; }
		public string ConnectionName { get; internal set; }
		public DwgDataType PropertyType { get; internal set; }
		public DynamicBlockReferencePropertyUnitsType UnitsType { get; internal set; }
		public bool HasValueSet => ValueSet != null;
		/// <summary>The values of the value set list (doubles, or shorts for a flip state).</summary>
		public IEnumerable ValueSetValues => ValueSet is ParameterValueSetList l ? l.Values.Select(b => b.AsArray()[0].Value).ToList() : new List<object>();
		internal ParameterValueSet ValueSet { get; set; }
		internal ResultBuffer Value { get; set; }
	}

	public partial class BlockParameterPropertyDescriptorCollection : IEnumerable
	{
		readonly List<BlockParameterPropertyDescriptor> list;
		internal BlockParameterPropertyDescriptorCollection(IEnumerable<BlockParameterPropertyDescriptor> items) { list = items.ToList(); }
		public int Count => list.Count;
		public BlockParameterPropertyDescriptor this[int i] => list[i];
		public IEnumerator GetEnumerator() => list.GetEnumerator();
	}

	/// <summary>A parameter node of a block's evaluation graph.</summary>
	public partial class BlockParameter : DBObject
	{
		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		internal virtual IEnumerable<BlockParameterPropertyDescriptor> Properties() => Enumerable.Empty<BlockParameterPropertyDescriptor>();
		public BlockParameterPropertyDescriptorCollection PropertyDescription => new BlockParameterPropertyDescriptorCollection(Properties());
		/// <summary>The connection name of the property of that name, "" when the parameter has none.</summary>
		public string GetPropertyConnectionName(string propertyName) => Properties().FirstOrDefault(p => p.PropertyName == propertyName)?.ConnectionName ?? "";
		internal BlockParameterPropertyDescriptor Property(string propertyName)
			=> string.IsNullOrEmpty(propertyName) ? Properties().FirstOrDefault() : Properties().FirstOrDefault(p => p.PropertyName == propertyName);
	}

	/// <summary>A parameter with a value of its own (distance, angle, number, integer or text) and an optional value set.</summary>
	public partial class BlockUserParameter : BlockParameter
	{
		public UserParameterType UserParamType { get; set; }
		public double Value { get; set; }
		public string TextValue { get; set; } = "";
		public bool ShowInProperties { get; set; } = true;
		/// <summary>Value set list; empty when the parameter has none.</summary>
		public List<double> ValueList { get; set; } = new List<double>();
		/// <summary>Increment value set (used when Increment &gt; 0): Minimum, Minimum + Increment, ... up to Maximum.</summary>
		public double Increment { get; set; }
		public double Minimum { get; set; }
		public double Maximum { get; set; }

		internal DwgDataType DataType => UserParamType == UserParameterType.Integer ? DwgDataType.DwgInt32 : UserParamType == UserParameterType.String ? DwgDataType.DwgText : DwgDataType.DwgReal;

		internal override IEnumerable<BlockParameterPropertyDescriptor> Properties()
		{
			var type = DataType;
			var units = UserParamType == UserParameterType.Angle ? DynamicBlockReferencePropertyUnitsType.Angular
				: UserParamType <= UserParameterType.YDistance ? DynamicBlockReferencePropertyUnitsType.Distance : DynamicBlockReferencePropertyUnitsType.NoUnits;
			int code = type == DwgDataType.DwgInt32 ? (int)DxfCode.Int32 : (int)DxfCode.Real;
			ParameterValueSet set = null;
			if (ValueList.Count > 0) set = new ParameterValueSetList(ValueList.Select(v => new ResultBuffer(new TypedValue(code, Typed(v)))));
			else if (Increment > 0) set = new ParameterValueSetIncrement(Increment, Minimum, Maximum, code == (int)DxfCode.Int32);
			var value = type == DwgDataType.DwgText ? new ResultBuffer(new TypedValue((int)DxfCode.Text, TextValue)) : new ResultBuffer(new TypedValue(code, Typed(Value)));
			yield return new BlockParameterPropertyDescriptor { PropertyName = Name, ConnectionName = "Value", PropertyType = type, UnitsType = units, ValueSet = set, Value = value };
		}

		object Typed(double v) => DataType == DwgDataType.DwgInt32 ? (object)(long)Math.Round(v) : v;
	}

	/// <summary>A flip parameter: its state (0 or 1) and the labels of both states.</summary>
	public partial class BlockFlipParameter : BlockParameter
	{
		public string BaseStateLabel { get; set; } = "Not flipped";
		public string FlippedStateLabel { get; set; } = "Flipped";
		public short FlipState { get; set; }

		internal override IEnumerable<BlockParameterPropertyDescriptor> Properties()
		{
			var set = new ParameterValueSetList(new[] { (short)0, (short)1 }.Select(s => new ResultBuffer(new TypedValue((int)DxfCode.Int16, s))));
			yield return new BlockParameterPropertyDescriptor
			{
				PropertyName = Name, ConnectionName = "FlipState", PropertyType = DwgDataType.DwgInt16,
				UnitsType = DynamicBlockReferencePropertyUnitsType.NoUnits, ValueSet = set, Value = new ResultBuffer(new TypedValue((int)DxfCode.Int16, FlipState)),
			};
		}
	}

	/// <summary>A lookup parameter: the text property a lookup table sets.</summary>
	public partial class BlockLookupParameter : BlockParameter
	{
		public string LookupValue { get; set; } = "";

		internal override IEnumerable<BlockParameterPropertyDescriptor> Properties()
		{
			yield return new BlockParameterPropertyDescriptor
			{
				PropertyName = Name, ConnectionName = "Lookup", PropertyType = DwgDataType.DwgText,
				UnitsType = DynamicBlockReferencePropertyUnitsType.NoUnits, Value = new ResultBuffer(new TypedValue((int)DxfCode.Text, LookupValue)),
			};
		}
	}

	/// <summary>A value set: which values a property may take.</summary>
	public abstract partial class ParameterValueSet
	{
		internal static double? Number(ResultBuffer b)
		{
			var v = b?.FirstOrDefault().Value;
			return v == null || v is string ? (double?)null : Convert.ToDouble(v, CultureInfo.InvariantCulture);
		}
		public bool ValueIsLegal(ResultBuffer value)
		{
			var d = Number(value);
			if (d == null) return value == null || !value.Any() || value.First().Value == null;
			return Math.Abs(Closest(d.Value) - d.Value) <= 1e-9 * Math.Max(1, Math.Abs(d.Value));
		}
		/// <summary>The legal value nearest to the given one (the value itself when it has no number).</summary>
		public ResultBuffer GetClosestLegalValue(ResultBuffer value)
		{
			var d = Number(value);
			if (d == null) return value;
			var tv = value.First();
			double c = Closest(d.Value);
			object typed = tv.Value is short ? (object)(short)Math.Round(c) : tv.Value is long ? (object)(long)Math.Round(c) : tv.Value is int ? (object)(int)Math.Round(c) : c;
			return new ResultBuffer(new TypedValue(tv.TypeCode, typed));
		}
		internal abstract double Closest(double d);
	}

	public partial class ParameterValueSetList : ParameterValueSet
	{
		readonly List<ResultBuffer> values;
		internal ParameterValueSetList(IEnumerable<ResultBuffer> values) { this.values = values.ToList(); }
		public IEnumerable<ResultBuffer> Values => values;
		internal override double Closest(double d) => values.Select(v => Number(v) ?? double.NaN).Where(x => !double.IsNaN(x)).OrderBy(x => Math.Abs(x - d)).DefaultIfEmpty(d).First();
	}

	public partial class ParameterValueSetIncrement : ParameterValueSet
	{
		readonly bool integral;
		internal ParameterValueSetIncrement(double increment, double minimum, double maximum, bool integral)
		{ Increment = increment; Minimum = minimum; Maximum = maximum; this.integral = integral; }
		public double Increment { get; }
		public double Minimum { get; }
		public double Maximum { get; }
		internal override double Closest(double d)
		{
			double c = Minimum + Math.Round((d - Minimum) / Increment) * Increment;
			c = Math.Max(Minimum, Maximum > Minimum ? Math.Min(Maximum, c) : c);
			return integral ? Math.Round(c) : c;
		}
	}

	/// <summary>The parameter view of one property (of a block parameter) or of an attribute definition.</summary>
	public interface IParameter : IDisposable
	{
		string Name { get; }
		string Description { get; }
		ParameterValueSet ValueSet { get; }
		DwgDataType DataType { get; }
		bool Angular { get; }
		DBObject ParameterObject { get; }
	}

	internal sealed class PropertyParameter : IParameter
	{
		readonly DBObject owner;
		readonly BlockParameterPropertyDescriptor desc;
		internal PropertyParameter(DBObject owner, BlockParameterPropertyDescriptor desc) { this.owner = owner; this.desc = desc; }
		public string Name => owner is AttributeDefinition a ? a.Tag : ((BlockParameter)owner).Name;
		public string Description => owner is AttributeDefinition a ? a.Prompt : ((BlockParameter)owner).Description;
		public ParameterValueSet ValueSet => desc?.ValueSet;
		public DwgDataType DataType => desc?.PropertyType ?? DwgDataType.DwgText;
		public bool Angular => desc != null && desc.UnitsType == DynamicBlockReferencePropertyUnitsType.Angular;
		public DBObject ParameterObject => owner;
		/// <summary>The property's current value.</summary>
		internal ResultBuffer Value => owner is AttributeDefinition a ? new ResultBuffer(new TypedValue((int)DxfCode.Text, a.TextString ?? "")) : desc?.Value ?? new ResultBuffer();
		public void Dispose() { }
	}

}

namespace Autodesk.AutoCAD.DatabaseServices
{
	using Autodesk.AutoCAD.Internal.DatabaseServices;

	public partial class DBObject
	{
		/// <summary>The parameter view of a property of this object (the first property for an empty name); null when it has none.</summary>
		public IParameter GetParameterInterface(string propertyName, bool create)
		{
			if (this is AttributeDefinition) return new PropertyParameter(this, null);
			if (this is BlockParameter p && p.Property(propertyName) is BlockParameterPropertyDescriptor d) return new PropertyParameter(this, d);
			return null;
		}
	}
}
