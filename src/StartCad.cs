using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.Win32;
using ZwStart.CAD;

namespace ZwStart
{
    /// <summary>
    /// Launches one installed CAD with a named profile. It sets environment variables, copies user
    /// data, creates the profile from the template if needed, writes the configured registry values
    /// and then starts the CAD.
    /// </summary>
    public class StartCad
    {
        
        public ICad Cad { get; set; }

        public String Profile { get; set; }

        /// <summary>
        /// 按产品配置
        /// </summary>
        public ZwLoaderConfig Config { get; set; }

        public string StartDir => Path.GetDirectoryName(typeof(StartCad).Assembly.Location);

        /// <summary>
        /// Each ';' entry is resolved through ParsePath, and UserData is appended last. For example
        /// "support;C:\lib" gives "&lt;StartDir&gt;\support;C:\lib;&lt;UserData&gt;".
        /// </summary>
        public string[] SupportDirs =>
            Config.SupportDir
                .Split(';')
                .Select(ParsePath)
                .Concat(new []{UserData})
                .ToArray();
        public string TemplateFile =>
            ParsePath(Config.TemplateFile);
        public string SupportDir => string.Join(";", SupportDirs);

        public string UserDataCache => ParsePath(Config.UserDataCache);
        
        public string UserData => UserDataCache;

        public string RoamableRootFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Cad.Manufacture, Cad.Product, Cad.Year, Cad.Language);
        public string LocalRootFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Cad.Manufacture, Cad.Product, Cad.Year, Cad.Language);
        public string InstallFolder => Cad.Location;
        public string TempFolder => Path.GetTempPath();
        public string UserProfileFolder => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        /// <summary>
        /// Any product name other than "zwcad", in any case, counts as OEM.
        /// </summary>
        public bool IsOem => !Cad.Product.Equals("zwcad", StringComparison.OrdinalIgnoreCase);
        
        /// <summary>
        /// Order matters. The environment variables must exist before any path or template is
        /// expanded. The template is imported only for a missing profile. RegValues are written
        /// every time, even to an existing profile.
        /// </summary>
        public void Start()
        {
            try
            {
                PrepareEnvironments();
                PrepareUserData();
                // Registry key names are case-insensitive.
                if (!Cad.ProfileNames.Contains(Profile, StringComparer.OrdinalIgnoreCase))
                {
                    AddProfileFromTemplate();
                }
                StartFromProfile();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Expands %VAR% and resolves relative paths against StartDir. A rooted result stays as it
        /// is, because Path.Combine returns a rooted second argument. A null argument throws.
        /// </summary>
        public string ParsePath(string s)
        {
            s = Environment.ExpandEnvironmentVariables(s);
            s = Path.Combine(StartDir, s);
            return s;
        }

        /// <summary>
        /// Only OEM products need the copy, and only when the cache directory exists.
        /// </summary>
        private void PrepareUserData()
        {
            if (!Directory.Exists(UserDataCache))
            {
                return;
            }
            if (!IsOem)
            {   // zwcad normally
                return;
            }
            // copy files that beginswith zwcad*
            DirectoryInfo di=new DirectoryInfo(UserDataCache);
            CopyZwcadFiles(di);
        }

        /// <summary>
        /// copy file zwcad... to product....
        /// </summary>
        private void CopyZwcadFiles(DirectoryInfo dirInfo)
        {
            foreach (var fi in dirInfo.GetFiles())
            {
                var name = fi.Name;
                if (name.Equals("zwcad") || name.Equals("zwcaddoc") || name.StartsWith("zwcad20"))
                {
                    // Replaces the five-character "zwcad" prefix with the product name. For
                    // example "zwcad2020.cfg" with Product "abc" becomes "abc2020.cfg". The name
                    // match is case-sensitive, and existing targets are never overwritten.
                    string newName = Cad.Product + name.Substring(5);
                    string fullName = Path.Combine(dirInfo.FullName, newName);
                    if (!File.Exists(fullName))
                    {
                        CopyFile(fi.FullName, fullName);
                    }
                }
            }
            foreach (var dInfo in dirInfo.GetDirectories())
            {
                CopyZwcadFiles(dInfo);
            }
        }

        private void CopyFile(string source, string dest)
        {
            File.Copy(source, dest);
        }

        private void StartFromProfile()
        {
            // CreateSubKey opens HKCU\<RegPath>\Profiles\<Profile>, creating it if it is absent.
            using (var profileK = Registry.CurrentUser.CreateSubKey(Cad.RegPath + "\\Profiles\\" + Profile))
            {
                if (profileK == null)
                {
                    return;
                }

                foreach (var setting in Config.RegValues)
                {
                    if (setting.Value == null)
                    {
                        continue;
                    }
                    // setting.RegPath is relative to the profile key and is created when missing.
                    using (var key = profileK.CreateSubKey(setting.RegPath))
                    {
                        if (key == null)
                        {
                            continue;

                        }

                        if (setting.ValueType == "string")
                        {
                            // Every string value is expanded and resolved like a path, so a
                            // non-rooted value gets the StartDir prefix.
                            string s = ParsePath(setting.Value as string);
                            // Append merges the ';' lists, keeping the existing order and adding
                            // only new parts. For example existing "a;b" plus "b;c" gives "a;b;c".
                            // If the value does not exist yet, it is written as given.
                            if (setting.Mode == RegSetting.RegMode.Append
                                && key.GetValueNames().Contains(setting.ValueName))
                            { // append mode
                                var newParts = s.Split(';');
                                var oString = key.GetValue(setting.ValueName).ToString();
                                var parts = oString.Split(';').ToList();
                                foreach (var str in newParts)
                                {
                                    if (!parts.Contains(str))
                                    {
                                        parts.Add(str);
                                    }
                                }
                                s = string.Join(";", parts);
                            }

                            key.SetValue(setting.ValueName, s);
                        }
                        else if (setting.ValueType == "int")
                        {
                            int v = Convert.ToInt32(setting.Value);
                            // A missing value reads as 0, so And against a missing value stores 0.
                            // Override and Append store v unchanged.
                            int iv = (int)key.GetValue(setting.ValueName, 0);
                            if (setting.Mode == RegSetting.RegMode.Or)
                            {
                                v = v | iv;
                            }else if (setting.Mode == RegSetting.RegMode.And)
                            {
                                v = v & iv;
                            }

                            key.SetValue(setting.ValueName, v);
                        }
                    }
                }
            }

            Startup(Profile);
        }

        private void AddProfileFromTemplate()
        {
            // A missing template is fatal, because there is no other way to create the profile.
            if (!File.Exists(TemplateFile))
            {
                throw new FileNotFoundException(Properties.Resources.配置文件未找到, TemplateFile);
            }

            string tmpFile = GetTmpFile();
            var content = File.ReadAllText(TemplateFile);
            Encoding encoding = TxtFileEncoder.GetEncoding(TemplateFile);
            content = ExpandRegfileEnvironments(content);
            File.WriteAllText(tmpFile, content, encoding);
            // Waits for reg.exe so the profile key exists before StartFromProfile writes into it.
            var p = Process.Start("reg.exe", $"import \"{tmpFile}\"");
            p?.WaitForExit();
            File.Delete(tmpFile);
        }

        /// <summary>
        /// .reg files escape backslashes, so each value's '\' is doubled. For example C:\a becomes
        /// C:\\a. A %NAME% with no matching variable stays literal.
        /// </summary>
        static string ExpandRegfileEnvironments(string content)
        {
            StringBuilder sb = new StringBuilder(content);

            foreach (System.Collections.DictionaryEntry e in Environment.GetEnvironmentVariables())
            {
                sb.Replace("%" + e.Key + "%", (e.Value as string)?.Replace("\\", "\\\\"));
            }

            return sb.ToString();
        }

        void OnCadStarted(Process process)
        {
            
        }

        void Startup(string profile)
        {
            var process = Cad.StartUp(profile);
            OnCadStarted(process);
        }

        /// <summary>
        /// define environments before copy template file
        /// </summary>
        void PrepareEnvironments()
        {
            // These variables feed ParsePath, the config paths and the template placeholders, so
            // this must run before any of them is resolved.
            Environment.SetEnvironmentVariable("RootDir", StartDir);
            Environment.SetEnvironmentVariable("ProfileName", Profile);
            Environment.SetEnvironmentVariable("Manufacture", Cad.Manufacture);
            Environment.SetEnvironmentVariable("Product", Cad.Product);
            Environment.SetEnvironmentVariable("Year", Cad.Year);
            // "2024" gives "24". A Year shorter than two characters throws.
            Environment.SetEnvironmentVariable("ShortYear", Cad.Year.Substring(2));
            Environment.SetEnvironmentVariable("Language", Cad.Language);
            Environment.SetEnvironmentVariable("Platform", Cad.X64 ? "x64" : "Win32");
            // SupportDir expands variables, so it can only use the ones set above this line.
            Environment.SetEnvironmentVariable("supports", SupportDir);

            Environment.SetEnvironmentVariable("RoamableRootFolder", RoamableRootFolder);
            Environment.SetEnvironmentVariable("LocalRootFolder", LocalRootFolder);
            Environment.SetEnvironmentVariable("InstallFolder", InstallFolder);
            Environment.SetEnvironmentVariable("TempFolder", TempFolder);
            Environment.SetEnvironmentVariable("UserProfileFolder", UserProfileFolder);
        }

        /// <summary>
        /// Picks the first tmpProfileN.reg in the temp folder that does not exist yet, counting
        /// from 1.
        /// </summary>
        string GetTmpFile()
        {
            var tempPath = Path.GetTempPath();
            string fileKey = "tmpProfile";
            string extKey = ".reg";
            int n = 0;
            string filepath;
            do
            {
                filepath = Path.Combine(tempPath, $"{fileKey}{++n}{extKey}");
            } while (File.Exists(filepath));

            return filepath;
        }
    }
}
