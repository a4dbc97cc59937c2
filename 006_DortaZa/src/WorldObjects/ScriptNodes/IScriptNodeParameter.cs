/*
 * Defines the editable values a script node exposes. Most implementations box one value in Value
 * under a fixed Name. WorldObjectScriptNodeParameter instead keeps fixed object targets and
 * dynamic collections, capped by a maximum count and filtered by a validity callback. It
 * serializes them as integer arrays, and its targets are re-added through the world loader when a
 * save is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;

namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// One value of a script node, edited in the editor's properties panel under Name.
	/// </summary>
	public interface IScriptNodeParameter
	{
		string Name { get; }
		object Value { get; set; }
	}

	/// <summary>
	/// Values lists the offered choices, and CustomText records whether free text is allowed
	/// besides them.
	/// </summary>
	public class MultiChoiceScriptNodeParameter : IScriptNodeParameter
	{
		private object _v;
		public readonly bool CustomText;
		private string name;

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return _v; }
			set { _v = value; }
		}

		public object[] Values
		{
			get;
			set;
		}

		public MultiChoiceScriptNodeParameter(string name, object value, object[] values, bool enableCustom = false)
		{
			this.name = name;
			this.Value = value;
			this.Values = values;
			this.CustomText = enableCustom;
		}
	}

	public class WorldObjectScriptNodeParameter : IScriptNodeParameter
	{
		private List<WorldObject> staticVals;
		private List<WorldObjectCollection> dynamicVals;
		private int maxAmount;
		private string name;

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			// Reading Value throws and writing is ignored, so targets must go through AddNode and
			// the Enumerate methods.
			get { throw new NotSupportedException(); }
			set { }
		}

		public WorldObjectParamValidity IsValid
		{
			get;
			private set;
		}

		/// <summary>
		/// Statics are yielded without revalidation; dynamic members are skipped if null or invalid
		/// and stop once the cap is reached. With maxAmount 3, two statics and a collection of five
		/// valid objects, it yields 2 + 1. Collection contents are read lazily, at enumeration
		/// time.
		/// </summary>
		public IEnumerable<WorldObject> Enumerate()
		{
			int amnt = maxAmount;

			foreach (var v in staticVals)
			{
				amnt--;
				yield return v;
			}

			foreach (var val in dynamicVals)
			{
				if (amnt <= 0)
					break;

				foreach (var v in val.Collection)
				{
					if (amnt <= 0)
						break;

					if (v != null && IsValid(v))
					{
						amnt--;

						yield return v;
					}
				}
			}
		}

		public IEnumerable<WorldObject> EnumerateStatic()
		{
			foreach (var val in staticVals)
				yield return val;
		}

		public IEnumerable<WorldObjectCollection> EnumerateDynamic()
		{
			foreach (var val in dynamicVals)
				yield return val;
		}

		public bool HasDynamics()
		{
			return dynamicVals.Count > 0;
		}

		public override string ToString()
		{
			return staticVals.Count + " + " + dynamicVals.Count;
		}

		public WorldObjectScriptNodeParameter(string name, WorldObjectParamValidity clbk, int amount = int.MaxValue)
		{
			this.name = name;
			this.maxAmount = amount;
			this.staticVals = new List<WorldObject>();
			this.dynamicVals = new List<WorldObjectCollection>();
			IsValid = clbk;
		}

		public void AddNode(WorldObject obj)
		{
			if (obj == null || !IsValid(obj))
				return;

			// When the list is full the oldest target is dropped. With maxAmount 1, adding B after
			// A leaves only B.
			if (maxAmount <= this.staticVals.Count)
				this.staticVals.RemoveAt(0);

			this.staticVals.Add(obj);
		}

		public void RemoveNode(WorldObject obj)
		{
			this.staticVals.Remove(obj);
		}

		/// <summary>
		/// Collections are not validated or checked for duplicates; their members are filtered
		/// later in Enumerate.
		/// </summary>
		public void AddNode(WorldObjectCollection coll)
		{
			if (coll == null)
				return;

			this.dynamicVals.Add(coll);
		}

		public void RemoveNode(WorldObjectCollection coll)
		{
			this.dynamicVals.Remove(coll);
		}

		public void ClearNodes()
		{
			staticVals.Clear();
			dynamicVals.Clear();
		}

		public static SValue Serialize(WorldObjectScriptNodeParameter param)
		{
			SObject obj = new SObject();

			// Empty lists are omitted, so a missing key means no targets of that kind.
			if (param.staticVals.Count > 0)
			{
				int[] x = new int[param.staticVals.Count];
				for (int i = 0; i < x.Length; i++)
					x[i] = param.staticVals[i].NodeId;

				obj.Set("static", SValue.FromIntegerArray(x));
			}

			if (param.dynamicVals.Count > 0)
			{
				// Dynamic targets are flattened into pairs of owner NodeId and collection ID. Two
				// collections give [owner1, id1, owner2, id2].
				int[] x = new int[param.dynamicVals.Count * 2];
				for (int i = 0; i < x.Length; i += 2)
				{
					x[i] = param.dynamicVals[i / 2].Owner.NodeId;
					x[i + 1] = param.dynamicVals[i / 2].ID;
				}

				obj.Set("dynamic", SValue.FromIntegerArray(x));
			}

			return obj;
		}

		/// <summary>
		/// Three saved shapes are accepted: a single id, an id array, or an object with static and
		/// dynamic arrays. Bare ids become static targets, passed with collection id -1.
		/// </summary>
		public static void Deserialize(SValue data, WorldLoader loader, WorldObjectScriptNodeParameter param)
		{
			if (data == null || data.IsNull())
				return;

			if (data.Type == SValueType.Integer)
			{
				// old save compat
				loader.AddScriptNodeObjectParam(param, data.GetInteger(), -1);
			}
			else if (data.Type == SValueType.IntegerArray)
			{
				// more old save compat
				foreach (var v in data.GetIntegerArray())
					loader.AddScriptNodeObjectParam(param, v, -1);
			}
			else if (data.Type == SValueType.Object)
			{
				var obj = data.GetObject();
				var stat = obj.Get("static");
				if (stat.Type == SValueType.IntegerArray)
				{
					foreach (var v in stat.GetIntegerArray())
						loader.AddScriptNodeObjectParam(param, v, -1);
				}

				var dyn = obj.Get("dynamic");
				if (dyn.Type == SValueType.IntegerArray)
				{
					var d = dyn.GetIntegerArray();
					for (int i = 0; i < d.Length; i += 2)
						loader.AddScriptNodeObjectParam(param, d[i], d[i + 1]);
				}
			}
		}
	}

	public class BooleanScriptNodeParameter : IScriptNodeParameter
	{
		private object _v;
		private string name;

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return _v; }
			set { _v = value; }
		}

		public BooleanScriptNodeParameter(string name, bool value)
		{
			this.name = name;
			this.Value = value;
		}
	}

	public class FloatScriptNodeParameter : IScriptNodeParameter
	{
		private object _v;
		private string name;

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return _v; }
			set { _v = value; }
		}

		public float MaxValue
		{
			get;
			private set;
		}

		public float MinValue
		{
			get;
			private set;
		}

		/// <summary>
		/// The Value setter does not clamp to MinValue or MaxValue.
		/// </summary>
		public FloatScriptNodeParameter(string name, float value, float min, float max)
		{
			this.name = name;
			this.Value = value;
			this.MinValue = min;
			this.MaxValue = max;
		}
	}

	public class IntegerScriptNodeParameter : IScriptNodeParameter
	{
		private object _v;
		private string name;

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return _v; }
			set { _v = value; }
		}

		public int MaxValue
		{
			get;
			private set;
		}

		public int MinValue
		{
			get;
			private set;
		}

		public IntegerScriptNodeParameter(string name, int value, int min, int max)
		{
			this.name = name;
			this.Value = value;
			this.MinValue = min;
			this.MaxValue = max;
		}
	}

	/// <summary>
	/// Value holds an int whose bits are named by Bits. With Value 5 (binary 101), IsSet(0) is true
	/// and IsSet(1) false, and SetBit(1, true) makes it 7.
	/// </summary>
	public class BitfieldScriptNodeParameter : IScriptNodeParameter
	{
		private object _v;
		private string name;

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return _v; }
			set { _v = value; }
		}

		public string[] Bits
		{
			get;
			private set;
		}

		public BitfieldScriptNodeParameter(string name, int value, string[] bits)
		{
			this.name = name;
			this.Value = value;
			this.Bits = bits;
		}

		public bool IsSet(int bit)
		{
			return (((int)Value >> bit) & 1) != 0;
		}

		public void SetBit(int bit, bool val)
		{
			if (val)
				Value = ((int)Value) | (1 << bit);
			else
				Value = ((int)Value) & ~(1 << bit);
		}
	}

	public class StringScriptNodeParameter : IScriptNodeParameter
	{
		private object _v;
		private string name;

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return _v; }
			set { _v = value; }
		}

		public StringScriptNodeParameter(string name, string value)
		{
			this.name = name;
			this.Value = value;
		}
	}

	/// <summary>
	/// Information is read-only text with an empty Name, and Value starts unset.
	/// </summary>
	public class InfoScriptNodeParameter : IScriptNodeParameter
	{
		public string Information
		{
			get;
			private set;
		}

		public InfoScriptNodeParameter(string info)
		{
			this.Information = info;
		}

		public string Name
		{
			get { return ""; }
		}

		public object Value
		{
			get;
			set;
		}
	}
}
