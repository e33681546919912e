/*
 * Tests profile setup and the encoding helper. A launch with no ZwStart profile is expected to
 * create it from the template. A missing template surfaces as a FileNotFoundException through the
 * dialog service. For a product other than ZWCAD, files named after zwcad in the user data cache
 * are copied under the product's name. TxtFileEncoder reads the byte order mark from a file or a
 * stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZwStart.CAD;
using ZwStart.ViewModel;

namespace ZwStart.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void CreatesAMissingProfileFromTheTemplate()
        {
            using (var cad = new TestCad("ZWCAD", "2095", "zh-CN", TestCad.Dir))
            {
                var errors = new ErrorRecorder();
                var vm = new MainViewModel { DialogServices = errors };
                // The TestCad has no profiles, so ZwStart does not exist before the launch.
                vm.SelectedCad = vm.Cads.Single(cad.Is);
                TestCad.ClearLog();

                vm.StartupCommand.Execute(null);

                Assert.Empty(errors.Errors);
                using (var profile = cad.OpenProfile("ZwStart"))
                using (var general = cad.OpenProfile("ZwStart", "General"))
                {
                    // The default value, with an empty name, holds the profile's name.
                    Assert.Equal("ZwStart", profile.GetValue(""));
                    // The template's %supports%, to which Append adds nothing new.
                    var support = Path.Combine(TestCad.Dir, "Support");
                    var userData = Path.Combine(TestCad.Dir, "UserDataCache");
                    Assert.Equal($"{support};{userData}", general.GetValue("ACAD"));
                    // The template's 2, Or 1.
                    Assert.Equal(3, general.GetValue("Flags"));
                }
                Assert.Matches("/p \"?ZwStart\"?", TestCad.WaitForLog());
            }
        }

        [Fact]
        public void ShowsTheErrorWhenTheTemplateIsMissing()
        {
            var template = Path.Combine(TestCad.Dir, "Profile.reg");
            using (var cad = new TestCad("ZWCAD", "2096", "zh-CN", TestCad.Dir))
            {
                // The template is moved rather than deleted so that finally can put it back for
                // the other tests.
                File.Move(template, template + ".moved");
                try
                {
                    var errors = new ErrorRecorder();
                    var vm = new MainViewModel { DialogServices = errors };
                    vm.SelectedCad = vm.Cads.Single(cad.Is);

                    vm.StartupCommand.Execute(null);

                    // The error reaches the recorder instead of the CAD starting; no log is
                    // awaited.
                    var error = Assert.IsType<FileNotFoundException>(Assert.Single(errors.Errors));
                    Assert.Equal("配置文件未找到", error.Message);
                }
                finally
                {
                    File.Move(template + ".moved", template);
                }
            }
        }

        [Fact]
        public void CopiesTheZwcadUserDataForAnOemProduct()
        {
            // An absolute folder in the temp directory, passed as UserDataCache.
            var cache = Path.Combine(Path.GetTempPath(), "ZwStartUserData");
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, "zwcad2024.cfg"), "copied");
            File.WriteAllText(Path.Combine(cache, "zwcaddoc"), "copied");
            // ZWOEMdoc already exists, so its copy from zwcaddoc must not replace it.
            File.WriteAllText(Path.Combine(cache, "ZWOEMdoc"), "kept");
            // Only the HKLM key is registered, without a Location. Start is called directly on a
            // ZwCad that has one, and Dispose also removes the HKCU profile that Start creates.
            using (new TestCad("ZWOEM", "2097", "zh-CN", null))
            {
                new StartCad
                {
                    Cad = new ZwCad { Product = "ZWOEM", Year = "2097", Language = "zh-CN", Location = TestCad.Dir },
                    Profile = "ZwStart",
                    Config = new ZwLoaderConfig
                    {
                        SupportDir = "Support", UserDataCache = cache, TemplateFile = "Profile.reg",
                        RegValues = new List<RegSetting>()
                    }
                }.Start();
            }

            // Only the product part of the name changes: zwcad2024.cfg becomes ZWOEM2024.cfg, and
            // the year stays 2024 although the CAD's year is 2097.
            Assert.Equal("copied", File.ReadAllText(Path.Combine(cache, "ZWOEM2024.cfg")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(cache, "ZWOEMdoc")));
            // Reached only when the asserts pass; a failure leaves the folder in place.
            Directory.Delete(cache, true);
        }

        [Fact]
        public void TellsTheEncodingFromTheByteOrderMark()
        {
            var file = Path.GetTempFileName();
            Encoding Detect(params byte[] bytes)
            {
                File.WriteAllBytes(file, bytes);
                return TxtFileEncoder.GetEncoding(file);
            }

            // FF FE gives little-endian UTF-16, EF BB BF gives UTF-8, and no mark gives
            // Encoding.Default.
            Assert.Equal(Encoding.Unicode, Detect(0xFF, 0xFE, 0x41, 0x00));
            Assert.Equal(Encoding.UTF8, Detect(0xEF, 0xBB, 0xBF, 0x41));
            Assert.Equal(Encoding.Default, Detect(0x41, 0x42));
            File.Delete(file);

            // From a stream: marks before any first character, and a text that ends inside a
            // UTF-8 sequence ("Le café" in a single-byte code page).
            Encoding DetectInStream(params byte[] bytes) => TxtFileEncoder.GetEncoding(new MemoryStream(bytes));
            Assert.Equal(Encoding.Unicode, DetectInStream(0xFF, 0xFE, 0x2D, 0x4E));
            // FE FF gives big-endian UTF-16.
            Assert.Equal(Encoding.BigEndianUnicode, DetectInStream(0xFE, 0xFF, 0x4E, 0x2D));
            // There is no mark, and the bytes are not valid UTF-8, so the expected result is
            // Encoding.Default, not UTF8.
            Assert.Equal(Encoding.Default, DetectInStream(0x4C, 0x65, 0x20, 0x63, 0x61, 0x66, 0xE9));
        }
    }
}
