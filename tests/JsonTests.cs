/*
 * Checks SimpleJsonParser lookups by colon-separated key paths, its array splitting, and the empty
 * results it gives for absent keys or malformed text.
 */
using CalsaFen;
using Xunit;

namespace CalsaFen.Tests
{
    public class JsonTests
    {
        [Fact]
        public void LooksUpNestedValuesAndSplitsArrays()
        {
            string json = "{\"token_type\":\"Bearer\",\"a\":{\"b\":\"x\",\"n\":[1, \"p,q\", {\"k\":2}]}}";
            // Values come back as raw JSON text, quotes included. The Ex form matches the key
            // regardless of case.
            Assert.Equal("\"x\"", SimpleJsonParser.GetJsonValue(json, "a:b"));
            Assert.Equal("\"Bearer\"", new SimpleJsonParser().GetJsonValueEx(json, "TOKEN_TYPE"));
            string array = SimpleJsonParser.GetJsonValue(json, "a:n");
            // Commas inside a string or a nested object do not split elements.
            Assert.Equal(new[] { "1", "\"p,q\"", "{\"k\":2}" }, SimpleJsonParser.ParseArray(array));
            Assert.Equal(SimpleJsonParser.ParseArray(array), new SimpleJsonParser().ParseArrayEx(array));
        }

        [Fact]
        public void AbsentKeysAndMalformedTextGiveNoValue()
        {
            Assert.Equal("", SimpleJsonParser.GetJsonValue("{\"a\":{\"b\":\"x\"}}", "a:c"));
            Assert.Equal("", SimpleJsonParser.GetJsonValue("{\"a\":{\"b\":\"x\"}}", "b"));
            Assert.Equal("", SimpleJsonParser.GetJsonValue("{\"a\":{\"b\":\"x\"}}", "a::b"));
            Assert.Equal("", SimpleJsonParser.GetJsonValue("{\"a: 1}", "a"));
            Assert.Empty(SimpleJsonParser.ParseArray("  "));
        }
    }
}
