/*
 * Exercises a profile's log file: writing titles and lines, reading them back in a loop, the log
 * that only profile 0 starts with, and the cap that closes the file. Files sit in the app folder
 * as Log0.txt for the first profile and Log1.txt for the one created after it, with tab-separated
 * titles on the first line.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace CylaZo.Tests
{
    public class LogTests
    {
        static readonly List<string> Titles = new List<string> { "BS", "TWA" };

        [Fact]
        public void RecordedLinesPlayBackInALoop()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                FDProfile profile = app.Main.ProfileMngr.CreateProfile("Race", out string error);
                Assert.Equal("", profile.OpenLogFile("w"));
                Assert.Equal(1, profile.WriteLogLine(Titles, new List<string> { "6.5", "40" }));
                // The titles are passed on every write but stored once, and a value that does not
                // parse, "x", is stored as written.
                Assert.Equal(1, profile.WriteLogLine(Titles, new List<string> { "7", "x" }));
                profile.CloseLogFile();

                Assert.Equal("", profile.OpenLogFile("r"));
                Assert.Equal(Titles, profile.ReadLogTitles());
                List<string> values = new List<string>();
                Assert.Equal(new[] { 6.5, 40 }, profile.ReadLogLine(ref values));
                Assert.Equal(new[] { 7.0, 0 }, profile.ReadLogLine(ref values));
                Assert.Equal(new[] { "7", "x" }, values);
                // After the last line, reading starts again at the first.
                Assert.Equal(new[] { 6.5, 40 }, profile.ReadLogLine(ref values));
                profile.CloseLogFile();
                // Carriage returns are removed so the comparison does not depend on the platform's
                // line ending.
                Assert.Equal("BS\tTWA\n6.5\t40\n7\tx\n", File.ReadAllText(Path.Combine(app.Folder, "Log1.txt")).Replace("\r", ""));
            }
        }

        [Fact]
        public void OnlyProfileZeroGetsTheShippedLog()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                FDProfile other = app.Main.ProfileMngr.CreateProfile("Other", out string error);
                Assert.False(other.LogFileExists());
                Assert.True(app.Main.ProfileMngr.Profiles[0].LogFileExists());
                Assert.StartsWith("BS\tTWA\tTWS\tTWD", File.ReadAllText(Path.Combine(app.Folder, "Log0.txt")));
            }
        }

        [Fact]
        public void TheLogClosesAfter1200DataLines()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                FDProfile profile = app.Profile;
                profile.OpenLogFile("w");
                List<string> values = new List<string> { "1", "2" };
                // 1199 writes return 1, the 1200th returns -1 and closes the log, and a write
                // after that returns 0. The file holds the titles plus 1200 data lines, 1201 in
                // all, so the closing write still stored its line.
                for (int i = 1; i < 1200; i++)
                {
                    Assert.Equal(1, profile.WriteLogLine(Titles, values));
                }
                Assert.Equal(-1, profile.WriteLogLine(Titles, values));
                Assert.Equal(0, profile.WriteLogLine(Titles, values));
                Assert.Equal(1201, File.ReadAllLines(Path.Combine(app.Folder, "Log0.txt")).Length);
            }
        }
    }
}
