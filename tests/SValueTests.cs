/*
 * Checks SValue, the game's typed value tree, through XML and binary round trips and through its
 * lenient getters. EveryType builds one object holding each kind of value. Xml renders a value to
 * text, which serves as a common form for comparing two trees.
 */
using System.IO;
using DortaZa;
using OpenTK;
using Xunit;

namespace Tests
{
    public class SValueTests
    {
        /// <summary>
        /// Built fresh on each call, so no test can change another's data. The inner string holds
        /// &lt;, &amp; and quotes to exercise escaping.
        /// </summary>
        static SObject EveryType()
        {
            var inner = new SObject();
            inner.Set("text", "a < b & \"c\"");
            var obj = new SObject();
            obj.Set("nothing", new SValue());
            obj.Set("flag", true);
            obj.Set("count", -7);
            obj.Set("ratio", 0.1f);
            obj.Set("name", "knight");
            // The int and string entries turn into SValues through implicit conversion, and the
            // last entry is an explicit null value.
            obj.Set("list", new SValue[] { 1, "two", new SValue() });
            obj.Set("inner", inner);
            obj.Set("ids", new int[] { 3, 0, -2 });
            obj.Set("pos", new Vector2(1.5f, -2.25f));
            return obj;
        }

        static string Xml(SValue value)
        {
            var writer = new StringWriter();
            SValue.SaveXML(value, writer, "", null);
            return writer.ToString();
        }

        [Fact]
        public void XmlIsReadAndWrittenBack()
        {
            // Each element name gives the value's type and the name attribute gives its key; the
            // reserved XML characters arrive escaped.
            var read = SValue.FromXMLString(
                "<dictionary id=\"x\">" +
                "<int name=\"count\">-7</int><float name=\"ratio\">0.1</float><bool name=\"flag\">true</bool>" +
                "<string name=\"name\">knight</string><vec2 name=\"pos\">1.5 -2.25</vec2><int-arr name=\"ids\">3 0 -2</int-arr>" +
                "<array name=\"list\"><int>1</int><string>two</string><null /></array>" +
                "<dictionary name=\"inner\"><string name=\"text\">a &lt; b &amp; \"c\"</string></dictionary>" +
                "<null name=\"nothing\" /></dictionary>");
            var obj = read.GetObject();

            Assert.Equal(-7, obj.Get("count").GetInteger());
            Assert.Equal(0.1f, obj.Get("ratio").GetFloat());
            Assert.True(obj.Get("flag").GetBoolean());
            Assert.Equal(new Vector2(1.5f, -2.25f), obj.Get("pos").GetVector2());
            Assert.Equal(new[] { 3, 0, -2 }, obj.Get("ids").GetIntegerArray());
            Assert.Equal(SValueType.Null, obj.Get("list").GetArray()[2].Type);
            Assert.Equal("a < b & \"c\"", obj.Get("inner").GetObject().Get("text").GetString());

            var written = Xml(read);
            // Compares one write against the write after reading that output back, not against the
            // input text, so the test requires the format to be stable rather than identical to
            // what was typed.
            Assert.Equal(written, Xml(SValue.FromXMLString(written)));
        }

        [Fact]
        public void BinaryReadsBackEveryType()
        {
            var stream = new MemoryStream();
            SValue.SaveStream(EveryType(), new BinaryWriter(stream));
            // The stream is rewound because SaveStream leaves it at the end.
            stream.Position = 0;
            var read = SValue.LoadStream(new BinaryReader(stream));

            foreach (var kv in EveryType())
                Assert.Equal(kv.Value.Type, read.GetObject().Get(kv.Key).Type);
            Assert.Equal(Xml(EveryType()), Xml(read));
            // Position equal to Length shows that reading consumed exactly what was written, with
            // no bytes left over.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void MissingKeyReadsAsNullValue()
        {
            // A missing key gives a non-null SValue of type null, whose getters answer null for an
            // object and 0 for an integer.
            var missing = EveryType().Get("absent");

            Assert.NotNull(missing);
            Assert.True(missing.IsNull());
            Assert.Null(missing.GetObject());
            Assert.Equal(0, missing.GetInteger());
        }

        [Fact]
        public void WrongTypedGetAnswersTheDefault()
        {
            var name = EveryType().Get("name");

            Assert.Equal(0, name.GetInteger());
            Assert.False(name.GetBoolean());
            Assert.Null(name.GetArray());
            // A float read as an integer is truncated, so 7.9 gives 7, not 8.
            Assert.Equal(7, SValue.FromFloat(7.9f).GetInteger());
        }
    }
}
