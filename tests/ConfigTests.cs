/*
 * Checks how ZwLoaderConfig reads its JSON and how Valid matches a CAD. RegValues entries come in
 * two forms: a short one, whose single property name is path@valueName, and a full one with named
 * fields. The CAD is a ZwCad built in memory, so no registry key is needed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZwStart.CAD;

namespace ZwStart.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ReadsTheShortAndTheFullRegValues()
        {
            var config = JsonConvert.DeserializeObject<List<ZwLoaderConfig>>(@"[{ ""RegValues"": [
                { ""General\\Sub@Name"": ""v"" },
                { ""RegPath"": ""General"", ""ValueName"": ""Flags"", ""Value"": 6, ""Mode"": ""And"", ""ValueType"": ""int"" },
                { ""RegPath"": ""General"", ""Value"": ""w"", ""Mode"": ""Append"" } ] }]").Single();

            var s = config.RegValues[0];
            var f = config.RegValues[1];
            // The short form splits at @: "General\Sub@Name" gives RegPath General\Sub and
            // ValueName Name, with Override mode and the string type.
            Assert.Equal(("General\\Sub", "Name", (object)"v", RegSetting.RegMode.Override, "string"),
                (s.RegPath, s.ValueName, s.Value, s.Mode, s.ValueType));
            // Json.NET reads a JSON integer into an object as a long, so the expected value is 6L,
            // not 6.
            Assert.Equal(("General", "Flags", (object)6L, RegSetting.RegMode.And, "int"),
                (f.RegPath, f.ValueName, f.Value, f.Mode, f.ValueType));
            // The full form without ValueName and ValueType gets their declared defaults.
            var d = config.RegValues[2];
            Assert.Equal(("", "string"), (d.ValueName, d.ValueType));
        }

        [Fact]
        public void ConditionsFitOnYearAndPlatformAndNeverOnAnUnknownKey()
        {
            var cad = new ZwCad { Product = "ZWCAD", Year = "2024", Language = "zh-CN", X64 = true };
            bool Fits(string conditions) =>
                JsonConvert.DeserializeObject<ZwLoaderConfig>($"{{ \"Conditions\": {conditions} }}").Valid(cad);

            // 2024 appears in the list "2023,2024" and the CAD is X64, so both conditions hold.
            Assert.True(Fits(@"{ ""year"": ""2023,2024"", ""platform"": ""X64"" }"));
            Assert.False(Fits(@"{ ""year"": ""2023 2025"" }"));
            Assert.False(Fits(@"{ ""platform"": ""Win32"" }"));
            // An unknown condition key is expected to make the entry fit no CAD.
            Assert.False(Fits(@"{ ""edition"": ""pro"" }"));
            // An entry without Conditions fits any CAD.
            Assert.True(JsonConvert.DeserializeObject<ZwLoaderConfig>("{ }").Valid(cad));
        }
    }
}
