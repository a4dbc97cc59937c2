/*
 * Holds one value together with its SValueType tag. Values are made by the From methods or the
 * implicit conversions, and a null reference passed to either gives a Null value. There are two
 * serialized forms, each written and read by a pair of mirrored methods: XML elements named by
 * type number through xmlNames, and a binary form with a type byte followed by the data. Both
 * forms recurse through arrays and objects. Getters check the tag or use an "as" cast, so asking
 * for the wrong type gives a default value instead of throwing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using OpenTK;

namespace DortaZa
{
    /// <summary> A typed value of the data tree that levels, saves, resources and network
    /// messages are made of. A getter of the wrong type answers the type's default (0, false,
    /// null); integers and floats read as each other. </summary>
    public class SValue
    {
        /// <summary>
        /// The stored data is a boxed object, and Type decides which cast the getters use.
        /// </summary>
        private object value;

        public SValueType Type { get; private set; }

        public SValue()
        {
            Type = SValueType.Null;
        }

        public SValue(SObject obj) : this(SValueType.Object, obj) { }

        public SValue(SValue[] arr) : this(SValueType.Array, arr) { }

        private SValue(SValueType type, object value)
        {
            // For example, a null string or a null SObject gives a value of type Null, never a
            // String or Object that holds null.
            this.Type = value == null ? SValueType.Null : type;
            this.value = value;
        }

        public object GetRawValue() { return value; }

        public bool IsNull() { return Type == SValueType.Null; }

        public bool GetBoolean() { return Type == SValueType.Boolean && (bool)value; }

        public int GetInteger()
        {
            if (Type == SValueType.Integer) return (int)value;
            // Converting from float truncates toward zero: 2.9f reads as 2, and -2.9f reads as -2.
            if (Type == SValueType.Float) return (int)(float)value;
            return 0;
        }

        public float GetFloat()
        {
            if (Type == SValueType.Float) return (float)value;
            if (Type == SValueType.Integer) return (int)value;
            return 0;
        }

        /// <summary>
        /// These getters use "as" instead of checking Type, so any mismatch, such as
        /// GetIntegerArray on an Array, gives null.
        /// </summary>
        public string GetString() { return value as string; }
        public SValue[] GetArray() { return value as SValue[]; }
        public SObject GetObject() { return value as SObject; }
        public int[] GetIntegerArray() { return value as int[]; }
        public Vector2 GetVector2() { return Type == SValueType.Vector2 ? (Vector2)value : Vector2.Zero; }

        /// <summary>
        /// FromBoolean, FromArray and FromVector2 are private, so other code reaches them only
        /// through the implicit conversions below.
        /// </summary>
        private static SValue FromBoolean(bool v) { return new SValue(SValueType.Boolean, v); }
        public static SValue FromInteger(int v) { return new SValue(SValueType.Integer, v); }
        public static SValue FromFloat(float v) { return new SValue(SValueType.Float, v); }
        public static SValue FromString(string v) { return new SValue(SValueType.String, v); }
        private static SValue FromArray(SValue[] v) { return new SValue(SValueType.Array, v); }
        public static SValue FromObject(SObject v) { return new SValue(SValueType.Object, v); }
        public static SValue FromIntegerArray(int[] v) { return new SValue(SValueType.IntegerArray, v); }
        private static SValue FromVector2(Vector2 v) { return new SValue(SValueType.Vector2, v); }

        /// <summary>
        /// These conversions let callers write, for example, obj["hp"] = 5 or obj["name"] = "x".
        /// </summary>
        public static implicit operator SValue(bool v) { return FromBoolean(v); }
        public static implicit operator SValue(int v) { return FromInteger(v); }
        public static implicit operator SValue(float v) { return FromFloat(v); }
        public static implicit operator SValue(string v) { return FromString(v); }
        public static implicit operator SValue(SValue[] v) { return FromArray(v); }
        public static implicit operator SValue(SObject v) { return FromObject(v); }
        public static implicit operator SValue(int[] v) { return FromIntegerArray(v); }
        public static implicit operator SValue(Vector2 v) { return FromVector2(v); }

        #region XML

        /// <summary>
        /// These are indexed by SValueType numbers, from "null" at 0 to "vec2" at 8. Reading and
        /// writing both index this array, so its order must match the enum.
        /// </summary>
        static readonly string[] xmlNames = { "null", "bool", "int", "float", "string", "array", "dictionary", "int-arr", "vec2" };

        public static SValue FromXMLString(string xml)
        {
            // PreserveWhitespace keeps the leading and trailing spaces of string values. The
            // numeric cases trim their text themselves.
            return FromXMLDocument(XElement.Parse(xml, LoadOptions.PreserveWhitespace));
        }

        /// <summary> Reads one value element; the name attribute of the element itself is not
        /// part of the value. </summary>
        public static SValue FromXMLDocument(XElement e)
        {
            // The element's position in xmlNames is its type; for example, <float> gives 3.
            int type = Array.IndexOf(xmlNames, e.Name.LocalName);
            if (type < 0)
                throw new FormatException("Unknown value element <" + e.Name.LocalName + ">");
            // e.Value joins all the text below the element. Only the leaf cases below use it.
            string text = e.Value;
            switch ((SValueType)type)
            {
                // bool.Parse accepts "true" or "false" in any case, and throws on any other text.
                case SValueType.Boolean: return FromBoolean(bool.Parse(text.Trim()));
                case SValueType.Integer: return FromInteger(int.Parse(text.Trim(), CultureInfo.InvariantCulture));
                case SValueType.Float: return FromFloat(ParseFloat(text));
                case SValueType.String: return FromString(text);
                case SValueType.Array:
                    return FromArray(e.Elements().Select(FromXMLDocument).ToArray());
                case SValueType.Object:
                    var obj = new SObject();
                    // Every child of a dictionary needs a name attribute, or reading its Value
                    // throws. A repeated name replaces the earlier member.
                    foreach (var child in e.Elements())
                        obj.Set(child.Attribute("name").Value, FromXMLDocument(child));
                    return FromObject(obj);
                case SValueType.IntegerArray:
                    // Empty text gives an empty array.
                    return FromIntegerArray(SplitNumbers(text).Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray());
                case SValueType.Vector2:
                    var xy = SplitNumbers(text);
                    // Only the first two numbers are used, and fewer than two throws an index
                    // error.
                    return FromVector2(new Vector2(ParseFloat(xy[0]), ParseFloat(xy[1])));
                default:
                    // The "null" element (index 0) ends here.
                    return new SValue();
            }
        }

        static string[] SplitNumbers(string text)
        {
            // RemoveEmptyEntries turns runs of whitespace into one separator, so "1  2\n3" splits
            // into three entries.
            return text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static float ParseFloat(string s)
        {
            return float.Parse(s.Trim(), CultureInfo.InvariantCulture);
        }

        static string FormatFloat(float f)
        {
            // The "R" round-trip format writes enough digits for ParseFloat to read the same float
            // back.
            return f.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary> Writes a value as XML, one element a line, children indented by a tab
        /// more than indent. name becomes the element's name attribute, as dictionary members
        /// need. </summary>
        public static void SaveXML(SValue value, TextWriter writer, string indent, string name, bool header = false)
        {
            // Callers ask for the header on the outermost call; the recursive calls use the
            // default of false.
            if (header)
                writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            if (value == null)
                value = new SValue();
            string tag = xmlNames[(int)value.Type];
            writer.Write(indent + "<" + tag);
            if (name != null)
                writer.Write(" name=\"" + SecurityElement.Escape(name) + "\"");

            string text = null;
            switch (value.Type)
            {
                case SValueType.Null:
                    // Null is written self-closing, for example <null name="x" />.
                    writer.WriteLine(" />");
                    return;
                case SValueType.Array:
                case SValueType.Object:
                    writer.WriteLine(">");
                    // Array items are written without a name. Object members use their key as the
                    // name attribute, which FromXMLDocument requires when reading back.
                    if (value.Type == SValueType.Array)
                        foreach (var v in value.GetArray())
                            SaveXML(v, writer, indent + "\t", null);
                    else
                        foreach (var kv in value.GetObject())
                            SaveXML(kv.Value, writer, indent + "\t", kv.Key);
                    // The closing tag uses the same indent as the opening one.
                    writer.WriteLine(indent + "</" + tag + ">");
                    return;
                case SValueType.Boolean: text = value.GetBoolean() ? "true" : "false"; break;
                case SValueType.Integer: text = value.GetInteger().ToString(CultureInfo.InvariantCulture); break;
                case SValueType.Float: text = FormatFloat(value.GetFloat()); break;
                // A String value never holds null here, because a null string would have become a
                // Null value.
                case SValueType.String: text = SecurityElement.Escape(value.GetString()); break;
                case SValueType.IntegerArray:
                    text = string.Join(" ", value.GetIntegerArray().Select(i => i.ToString(CultureInfo.InvariantCulture)));
                    break;
                case SValueType.Vector2:
                    // A vector is written as "X Y", the form the vec2 case splits on read.
                    text = FormatFloat(value.GetVector2().X) + " " + FormatFloat(value.GetVector2().Y);
                    break;
            }
            // Each leaf is written on one line, for example <int name="hp">5</int>.
            writer.WriteLine(">" + text + "</" + tag + ">");
        }

        #endregion

        #region Binary

        /// <summary> Reads a value written by SaveStream: a type byte, then its data. </summary>
        public static SValue LoadStream(BinaryReader reader)
        {
            // The first byte is the SValueType number. A number outside the enum falls through to
            // the default case and throws.
            var type = (SValueType)reader.ReadByte();
            int count;
            switch (type)
            {
                case SValueType.Null: return new SValue();
                case SValueType.Boolean: return FromBoolean(reader.ReadBoolean());
                case SValueType.Integer: return FromInteger(reader.ReadInt32());
                case SValueType.Float: return FromFloat(reader.ReadSingle());
                // ReadString reads the length-prefixed string that BinaryWriter.Write(string)
                // produces.
                case SValueType.String: return FromString(reader.ReadString());
                case SValueType.Array:
                    // The element count comes first as an Int32, as SaveStream writes it.
                    var arr = new SValue[reader.ReadInt32()];
                    for (int i = 0; i < arr.Length; i++)
                        arr[i] = LoadStream(reader);
                    return FromArray(arr);
                case SValueType.Object:
                    var obj = new SObject();
                    // An object is a count followed by pairs of key and value. A repeated key
                    // replaces the earlier value through Set.
                    count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string key = reader.ReadString();
                        obj.Set(key, LoadStream(reader));
                    }
                    return FromObject(obj);
                case SValueType.IntegerArray:
                    var ints = new int[reader.ReadInt32()];
                    for (int i = 0; i < ints.Length; i++)
                        ints[i] = reader.ReadInt32();
                    return FromIntegerArray(ints);
                case SValueType.Vector2:
                    // X is read before Y, the order in which SaveStream writes them.
                    float x = reader.ReadSingle();
                    return FromVector2(new Vector2(x, reader.ReadSingle()));
                default:
                    throw new InvalidDataException("Unknown value type " + (int)type);
            }
        }

        public static void SaveStream(SValue value, BinaryWriter writer)
        {
            // A null reference is saved as a lone Null type byte.
            if (value == null)
                value = new SValue();
            // This type byte is what LoadStream switches on. Null has no data after it.
            writer.Write((byte)value.Type);
            switch (value.Type)
            {
                case SValueType.Boolean: writer.Write(value.GetBoolean()); break;
                case SValueType.Integer: writer.Write(value.GetInteger()); break;
                case SValueType.Float: writer.Write(value.GetFloat()); break;
                case SValueType.String: writer.Write(value.GetString()); break;
                case SValueType.Array:
                    // The length is written before the items so that LoadStream can size its array
                    // before reading them.
                    writer.Write(value.GetArray().Length);
                    foreach (var v in value.GetArray())
                        SaveStream(v, writer);
                    break;
                case SValueType.Object:
                    // Count is the number of stored keys, including those set to null, so it
                    // matches the number of pairs written below.
                    writer.Write(value.GetObject().Count);
                    foreach (var kv in value.GetObject())
                    {
                        writer.Write(kv.Key);
                        SaveStream(kv.Value, writer);
                    }
                    break;
                case SValueType.IntegerArray:
                    writer.Write(value.GetIntegerArray().Length);
                    foreach (var i in value.GetIntegerArray())
                        writer.Write(i);
                    break;
                case SValueType.Vector2:
                    // X is written before Y, matching the read order in LoadStream.
                    writer.Write(value.GetVector2().X);
                    writer.Write(value.GetVector2().Y);
                    break;
            }
        }

        #endregion
    }
}
