/*
 * Checks the two JSON libraries in use. MiniJSON reads integers as long and fractions as double,
 * keeps null and escaped quotes, writes compact text with floats, ints and arrays as shown, and
 * returns null for malformed input. JsonObject's indexer returns long, double or bool, null for a
 * missing key, and hands out nested arrays as shared nodes, so edits made through them appear when
 * the root is serialized.
 */
using System.Collections.Generic;
using System.Net.Json;
using MiniJSON;
using Xunit;

namespace Tests.EngineUI
{
    public class JsonTests
    {
        [Fact]
        public void MiniJsonRoundTripKeepsTypes()
        {
            var parsed = Json.Deserialize("[\"ev\",{\"id\":7,\"score\":9.5,\"ok\":true,\"name\":\"a\\\"b\",\"none\":null,\"list\":[1,{\"x\":2}]}]") as List<object>;
            Assert.Equal("ev", parsed[0]);
            var d = parsed[1] as Dictionary<string, object>;
            Assert.IsType<long>(d["id"]);
            Assert.IsType<double>(d["score"]);
            Assert.Equal(true, d["ok"]);
            Assert.Null(d["none"]);
            var list = d["list"] as List<object>;
            Assert.Equal(2L, ((Dictionary<string, object>)list[1])["x"]);

            string text = Json.Serialize(new List<object> { "ev", new Dictionary<string, object> { { "f", 1.5f }, { "i", 3 }, { "s", "q\"" }, { "b", false }, { "n", null }, { "a", new[] { 1, 2 } } } });
            Assert.Equal("[\"ev\",{\"f\":1.5,\"i\":3,\"s\":\"q\\\"\",\"b\":false,\"n\":null,\"a\":[1,2]}]", text);
            Assert.Null(Json.Deserialize("{bad"));
        }

        [Fact]
        public void JsonObjectGetSetSharesNestedNodes()
        {
            var json = JsonObject.Parse("{\"effectvolume\":80,\"rate\":0.5,\"on\":true,\"name\":\"x\",\"arr\":[1,2]}");
            Assert.Equal(80L, json["effectvolume"]);
            Assert.Equal(0.5, json["rate"]);
            Assert.Equal(true, json["on"]);
            Assert.Null(json["missing"]);

            var arr = (JsonObject)json["arr"];
            Assert.True(arr.IsArray);
            arr[1] = "b";
            // Index 2 is one past the end of the two-element array and extends it; the new value
            // survives a ToString and Parse round trip.
            arr[2] = 3;
            json["name"] = 5;
            var back = JsonObject.Parse(json.ToString());
            Assert.Equal("b", ((JsonObject)back["arr"])[1]);
            Assert.Equal(3L, ((JsonObject)back["arr"])[2]);
            Assert.Equal(5L, back["name"]);
        }
    }
}
