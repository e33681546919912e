/*
 * Registers two languages of one test year, only one with a Location, and expects just that one
 * listed, with its HKCU profile.
 */
using System.Linq;
using Xunit;
using ZwStart.CAD;

namespace ZwStart.Tests
{
    public class InstalledCadTests
    {
        [Fact]
        public void ListsTheCadsThatHaveALocation()
        {
            using (var cad = new TestCad("ZWCAD", "2091", "zh-CN", TestCad.Dir, "P1"))
            using (new TestCad("ZWCAD", "2091", "en-US", null))
            {
                var found = Assert.Single(ZwCad.GetInstalledCads(), c => c.Year == "2091");
                // Compared ignoring case, as TestCad.Is does.
                Assert.Equal("ZWCAD", found.Product, ignoreCase: true);
                Assert.Equal("zh-CN", found.Language, ignoreCase: true);
                Assert.Equal(TestCad.Dir, found.Location);
                Assert.True(cad.Is(found));
                Assert.Equal("P1", Assert.Single(found.ProfileNames), ignoreCase: true);
            }
        }
    }
}
