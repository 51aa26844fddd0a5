/*
 * Starts the app on an empty device, where the connection settings come first, and checks that OK
 * then shows the default page with four tiles and saves the profile list.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace CylaZo.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartOpensConnectionsThenOkShowsPage1WithItsFourTiles()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                Assert.Contains("Row 'VelnonorDisplayUdp' '50005'", app.Screen);
                Assert.Contains("toolbar: Cancel | OK", app.Screen);

                string screen = app.Do("tap OK");

                Assert.Contains("Label 'Page1 (Default)'", screen);
                Assert.Equal(4, Regex.Matches(screen, "ucVarValue \\(double tap\\)").Count);
                // No data has arrived yet, so each tile still shows a dash placeholder instead of
                // a value.
                Assert.Equal(new[] { "-.-", "-", "-.-", "-" }, app.Tiles().ConvertAll(t => t.VarValueString));
                Assert.Contains("FILE=\"CylaZo.xml\"", File.ReadAllText(Path.Combine(app.Folder, "FDProfiles.xml")));
            }
        }
    }
}
