/*
 * Finds the CADs registered under HKLM\SOFTWARE\ZWSOFT and starts one of them. GetInstalledCads
 * searches the 64-bit registry view and then the 32-bit one, building one ZwCad for each
 * Product\Year\Language key that holds a string Location value. Each instance derives RegPath from
 * Product, Year and Language. ProfileNames reads that path below HKCU, and StartUp runs ZWCAD.exe
 * from Location with the product, language and profile on its command line.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ZwStart.CAD
{
    /// <summary>
    /// A CAD installed under HKLM\SOFTWARE\ZWSOFT\&lt;Product&gt;\&lt;Year&gt;\&lt;Language&gt;.
    /// </summary>
    public class ZwCad : ICad
    {
        public const string ManufactureName = "ZWSOFT";

        public string Manufacture => ManufactureName;
        public string Product { get; set; }
        public string Year { get; set; }
        public string Language { get; set; }
        public bool X64 { get; set; }
        public string Location { get; set; }

        public string RegPath => $"SOFTWARE\\{Manufacture}\\{Product}\\{Year}\\{Language}";

        public string[] ProfileNames
        {
            get
            {
                // The key is reopened on every read, so a profile created after the CAD was
                // listed, for example by a launch, shows up on the next get.
                using (var key = Registry.CurrentUser.OpenSubKey(RegPath + "\\Profiles"))
                {
                    return key?.GetSubKeyNames() ?? new string[0];
                }
            }
        }

        public Process StartUp(string profile)
        {
            // Each value goes in double quotes so that a name with spaces stays one argument.
            return Process.Start(Path.Combine(Location, "ZWCAD.exe"),
                $"/product \"{Product}\" /language \"{Language}\" /p \"{profile}\"");
        }

        /// <summary>
        /// Lists the keys Product\Year\Language below HKLM\SOFTWARE\ZWSOFT that have a Location
        /// value, first in the 64-bit view, then in the 32-bit view. A CAD found in both views is
        /// listed once, as X64.
        /// </summary>
        public static ZwCad[] GetInstalledCads()
        {
            var cads = new List<ZwCad>();
            // Order matters: the 64-bit view comes first, so the duplicate check below keeps its
            // entry.
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var zwsoft = baseKey.OpenSubKey("SOFTWARE\\" + ManufactureName))
                {
                    if (zwsoft == null)
                    {
                        continue;
                    }

                    foreach (var path in zwsoft.GetSubKeys(3))
                    {
                        using (var key = zwsoft.OpenSubKey(path))
                        {
                            // A missing or non-string Location gives null, and the check below
                            // then drops the key.
                            var location = key?.GetValue("Location") as string;
                            var parts = path.Split('\\');
                            var cad = new ZwCad
                            {
                                Product = parts[0], Year = parts[1], Language = parts[2],
                                X64 = view == RegistryView.Registry64, Location = location
                            };
                            // The RegPath comparison is ordinal and case-sensitive. For example,
                            // ZWCAD\2024\zh-CN found in both views yields one entry, with X64
                            // true.
                            if (location != null && cads.All(c => c.RegPath != cad.RegPath))
                            {
                                cads.Add(cad);
                            }
                        }
                    }
                }
            }

            return cads.ToArray();
        }
    }
}
