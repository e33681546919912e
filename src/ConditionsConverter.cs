using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using ZwStart.CAD;

namespace ZwStart
{
    public interface ICondition
    {
        bool Valid(ICad cad);
    }

    /// <summary>
    /// Key picks cad, year, language or platform. Value lists the accepted values, split on space,
    /// comma, ';' or '|' and compared without case. For example year "2020,2021" accepts 2021.
    /// </summary>
    public class Condition: ICondition
    {
        public readonly char[] _separators = new char[] { ' ', ',', ';', '|' };

        public string Key { get; set; }
        public string Value { get; set; }

        public bool Valid(ICad cad)
        {
            // An empty Value accepts any CAD.
            if (string.IsNullOrWhiteSpace(Value))
            {
                return true;
            }

            switch (Key.ToLower())
            {
                case "cad":
                    return ValidValue(cad.Product, Value);
                case "year":
                    return ValidValue(cad.Year, Value);
                case "language":
                    return ValidValue(cad.Language, Value);
                case "platform":
                    return ValidPlatform(cad.X64, Value);
            }

            // An unknown key never matches, so it rules the config out.
            return false;
        }

        bool ValidPlatform(bool cadX64, string value)
        {
            // Uses the same "x64"/"Win32" strings as the Platform environment variable.
            return ValidValue(cadX64?"x64":"Win32", value);
        }

        bool ValidValue(string prodValue, string condValue)
        {
            return condValue.Split(_separators).Contains(prodValue, StringComparer.OrdinalIgnoreCase);
        }
    }

    public class ConditionsConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Each JSON pair becomes one Condition, in document order.
            var dictionary = serializer.Deserialize<Dictionary<string, string>>(reader);
            return dictionary.Select(p => new Condition() {Key = p.Key, Value = p.Value}).ToArray();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType.IsSubclassOf(typeof(System.Collections.IDictionary));
        }

        public override bool CanRead => true;
    }
}
