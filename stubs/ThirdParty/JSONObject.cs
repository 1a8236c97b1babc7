// Small working replacement of the "JSON Object" Unity asset: a JSON tree with the members the game uses
// (list, str, AddField, ToString), parsed and written through Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public double n;
    public bool b;

    public JSONObject()
    {
    }

    // maxDepth and storeExcessLevels only limit deep trees in the asset; strict rejects loose text, so a
    // reply that does not parse leaves a NULL object either way.
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        JToken token;
        try
        {
            // Dates stay text, as the asset keeps them.
            JsonTextReader reader = new JsonTextReader(new StringReader(str)) { DateParseHandling = DateParseHandling.None };
            token = JToken.ReadFrom(reader);
        }
        catch (JsonException)
        {
            return;
        }
        Fill(this, token);
    }

    public void AddField(string name, string val)
    {
        if (type != Type.OBJECT)
        {
            type = Type.OBJECT;
            list = new List<JSONObject>();
            keys = new List<string>();
        }
        keys.Add(name);
        list.Add(new JSONObject { type = Type.STRING, str = val });
    }

    public override string ToString()
    {
        return ToToken().ToString(Formatting.None);
    }

    private static void Fill(JSONObject target, JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                target.type = Type.OBJECT;
                target.list = new List<JSONObject>();
                target.keys = new List<string>();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    JSONObject child = new JSONObject();
                    Fill(child, property.Value);
                    target.keys.Add(property.Name);
                    target.list.Add(child);
                }
                break;
            case JTokenType.Array:
                target.type = Type.ARRAY;
                target.list = new List<JSONObject>();
                foreach (JToken item in (JArray)token)
                {
                    JSONObject child = new JSONObject();
                    Fill(child, item);
                    target.list.Add(child);
                }
                break;
            case JTokenType.Integer:
            case JTokenType.Float:
                target.type = Type.NUMBER;
                target.n = token.Value<double>();
                break;
            case JTokenType.Boolean:
                target.type = Type.BOOL;
                target.b = token.Value<bool>();
                break;
            case JTokenType.Null:
            case JTokenType.Undefined:
                break;
            default:
                target.type = Type.STRING;
                target.str = token.ToString();
                break;
        }
    }

    private JToken ToToken()
    {
        switch (type)
        {
            case Type.OBJECT:
                JObject obj = new JObject();
                // Newtonsoft's JObject indexer overwrites a key it already holds, so a key added
                // twice comes out as one pair in this stub's text, with the last value. The asset
                // writes every pair it holds.
                for (int i = 0; i < list.Count; i++)
                    obj[keys[i]] = list[i].ToToken();
                return obj;
            case Type.ARRAY:
                JArray array = new JArray();
                foreach (JSONObject item in list)
                    array.Add(item.ToToken());
                return array;
            case Type.STRING:
                return new JValue(str);
            case Type.NUMBER:
                // Every number goes out as a double, so a whole number gets a decimal point here:
                // a parsed 3 is written 3.0, as Newtonsoft writes doubles. The asset writes it as
                // 3.
                return new JValue(n);
            case Type.BOOL:
                return new JValue(b);
            default:
                return JValue.CreateNull();
        }
    }
}
