using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZwStart
{
    /// <summary>
    /// Reading goes through RegValuesConverter, so JSON can give either the short one-pair form or
    /// the full object form.
    /// </summary>
    [JsonConverter(typeof(RegValuesConverter))]
    public class RegSetting
    {
        public string RegPath { get; set; }
        [System.ComponentModel.DefaultValue("")]
        public string ValueName { get; set; } = "";
        public Object Value { get; set; }

        [System.ComponentModel.DefaultValue(RegMode.Override)]
        public RegMode Mode { get; set; }

        [System.ComponentModel.DefaultValue("string")]
        public String ValueType { get; set; } = "string";

        public enum RegMode
        {
            Override,
            Append,
            Or,
            And
        }

    }


    public class RegValuesConverter : JsonConverter<RegSetting>
    {
        public override void WriteJson(JsonWriter writer, RegSetting value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Short form: a single pair "RegPath@ValueName": "value", read as an Override string. For
        /// example {"Software\\A@Path": "x"} gives RegPath "Software\\A" and ValueName "Path".
        /// Without '@' the ValueName is "", which is the key's default value.
        /// </summary>
        public override RegSetting ReadJson(JsonReader reader, Type objectType, RegSetting existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.StartObject)
            {
                return null;
            }

            JObject j = JObject.Load(reader);
            try
            {
                Dictionary<string, string> dict = j.ToObject<Dictionary<string, string>>();
                // An object with both RegPath and Value is the full form. Throwing here sends it
                // to the catch block, which reads it as a plain RegSetting. Any other failure
                // above goes there too.
                if (dict.ContainsKey("RegPath") && dict.ContainsKey("Value"))
                {
                    // need used default object
                    throw new Exception();
                }

                // An empty object makes First throw, so it also ends up in the catch block.
                KeyValuePair<string, string> key = dict.First();
                string keyName = key.Key;
                // Only the last '@' splits the key, so the path itself may contain '@'.
                int at = keyName.LastIndexOf('@');
                if (at < 0)
                {
                    return new RegSetting
                    {
                        RegPath = keyName,
                        ValueName = "",
                        Value = key.Value,
                        Mode = RegSetting.RegMode.Override,
                        ValueType = "string"
                    };
                }
                else
                {
                    return new RegSetting
                    {
                        RegPath = keyName.Substring(0, at),
                        ValueName = keyName.Substring(at + 1),
                        Value = key.Value,
                        Mode = RegSetting.RegMode.Override,
                        ValueType = "string"
                    };
                }
            }catch
            {
                // Turning off CanRead makes the nested ToObject use default deserialization
                // instead of calling this converter again.
                _canRead = false;
                var reg = j.ToObject<RegSetting>();
                _canRead = true;
                if (reg != null)
                {
                    return reg;
                }
            }
            return null;
           
        }
        bool _canRead = true;
        public override bool CanRead => _canRead;
    }
}
