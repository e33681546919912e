using Microsoft.Win32;
using System.IO;
using System.Linq;
using Xunit;
using ZwStart.ViewModel;

namespace ZwStart.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void StartsTheChosenCadWithItsProfileAndKeepsTheChoice()
        {
            using (var a = new TestCad("ZWCAD", "2092", "zh-CN", TestCad.Dir, "ZwStart"))
            using (var b = new TestCad("ZWCAD", "2093", "zh-CN", TestCad.Dir, "ZwStart"))
            {
                foreach (var cad in new[] { a, b })
                {
                    // Seeds an existing ZwStart profile for each CAD, so the launch edits these
                    // values instead of creating them.
                    using (var general = Registry.CurrentUser.CreateSubKey(cad.RegPath + @"\Profiles\ZwStart\General"))
                    {
                        general.SetValue("ACAD", "x;y");
                        general.SetValue("Flags", 4);
                    }
                }
                var errors = new ErrorRecorder();
                var vm = new MainViewModel { DialogServices = errors, NeverShowAgain = true };
                // The later of the two, so the choice that comes back is not just the first CAD.
                vm.SelectedCad = vm.Cads.Last(c => a.Is(c) || b.Is(c));
                TestCad.ClearLog();

                vm.StartupCommand.Execute(null);

                Assert.Empty(errors.Errors);
                using (var general = Registry.CurrentUser.OpenSubKey(vm.SelectedCad.RegPath + @"\Profiles\ZwStart\General"))
                {
                    var support = Path.Combine(TestCad.Dir, "Support");
                    var userData = Path.Combine(TestCad.Dir, "UserDataCache");
                    // The existing "x;y" is expected to be kept, with the Support and
                    // UserDataCache folders appended after semicolons.
                    Assert.Equal($"x;y;{support};{userData}", general.GetValue("ACAD"));
                    // The seeded 4, Or 1, gives 5.
                    Assert.Equal(5, general.GetValue("Flags"));
                    Assert.Equal(TestCad.Dir, general.GetValue("StartDir"));
                }
                // The quotes are optional in the pattern because the logged command line may or
                // may not keep them.
                Assert.Matches("/p \"?ZwStart\"?", TestCad.WaitForLog());

                // Startup saved NeverShowAgain and LastCad, so a new view model restores both. The
                // settings stay changed after the test.
                var next = new MainViewModel();
                Assert.True(next.NeverShowAgain);
                Assert.Equal(vm.SelectedCad.RegPath, next.SelectedCad.RegPath);
            }
        }

        [Fact]
        public void LeavesOutTheCadsThatNoConfigFits()
        {
            using (var zwcad = new TestCad("ZWCAD", "2094", "zh-CN", TestCad.Dir))
            using (var oem = new TestCad("ZWOEM", "2094", "zh-CN", TestCad.Dir))
            {
                var cads = new MainViewModel().Cads;
                Assert.Contains(cads, zwcad.Is);
                // ZWOEM has a Location too, so only the configs can exclude it.
                Assert.DoesNotContain(cads, oem.Is);
            }
        }
    }
}
