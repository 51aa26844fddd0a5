/*
 * Covers the page menu through the app's UI script: adding, renaming, retyping, deleting and
 * stepping through pages, Night View colours, and the lock worked by the volume buttons. Order is
 * checked through NameOfPage and the Page elements under Pages in the profile XML. The page in
 * front is checked through its title label, 'name (profile)'.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xunit;

namespace CylaZo.Tests
{
    public class PageTests
    {
        /// <summary>The app on its main page with pages Page1, Second and Third.</summary>
        static AppOnDevice AppWithThreePages()
        {
            AppOnDevice app = new AppOnDevice();
            // Each added page comes to the front, so Third is showing when this returns.
            app.Do("tap OK");
            foreach (string name in new[] { "Second", "Third" })
            {
                app.Do("tap Pages");
                app.Do("tap Add a new page");
                app.Do("type " + app.Number("Entry '") + " " + name);
                app.Do("tap OK");
            }
            return app;
        }

        [Fact]
        public void PrevNextAndGoToPageWrapAndShowThePageAndProfileNames()
        {
            using (AppOnDevice app = AppWithThreePages())
            {
                Assert.Contains("Label 'Third (Default)'", app.Screen);
                // Next wraps from the last page to the first, Prev wraps back, and a second Prev
                // steps down to Second.
                Assert.Contains("Label 'Page1 (Default)'", app.Do("tap Next"));
                Assert.Contains("Label 'Third (Default)'", app.Do("tap Prev"));
                Assert.Contains("Label 'Second (Default)'", app.Do("tap Prev"));

                // The sheet lists the pages in their order, with Cancel last.
                Assert.Contains("sheet 'Go To Page' [Page1] [Second] [Third] [Cancel]", app.Do("tap Go To Page"));
                Assert.Contains("Label 'Page1 (Default)'", app.Do("tap Page1"));
            }
        }

        [Fact]
        public void AnEditedPageKeepsItsPlaceAndStaysInFrontWithItsNewName()
        {
            using (AppOnDevice app = AppWithThreePages())
            {
                app.Do("tap Prev");
                app.Do("tap Pages");
                // A page of the default type shows exactly one 'Number of Rows' label in the
                // editor.
                Assert.Single(Regex.Matches(app.Do("tap Edit this page"), "Label 'Number of Rows'"));
                app.Do("type " + app.Number("Entry 'Second'") + " Wind");
                app.Do("pick " + app.Number("Picker 'Page Type'") + " Rows");
                app.Do("pick " + app.Number("Picker 'Page Type'") + " Columns");
                // After choosing Rows and then Columns, only one layout label is on screen, not
                // one per choice made.
                Assert.Single(Regex.Matches(app.Screen, "Label '(Number of Rows|Rows|Columns)'"));

                Assert.Contains("Label 'Wind (Default)'", app.Do("tap OK"));
                // The renamed page keeps index 1, and Next from it reaches Third, so it stayed in
                // front after OK.
                Assert.Equal(new[] { "Page1", "Wind", "Third" }, Enumerable.Range(0, 3).Select(app.Main.NameOfPage));
                Assert.Contains("Label 'Third (Default)'", app.Do("tap Next"));
                // TYPE "2" is what the Columns choice saves, matching the Columns page in the next
                // test's XML.
                Assert.Equal("2", app.Profile.XmlProfile.DocumentElement["Pages"].ChildNodes[1].Attributes["TYPE"].Value);
            }
        }

        [Fact]
        public void RowsAndColumnsWithNoTilesGetOneOnOk()
        {
            // Both pages declare a Struct0 of SIZE 1 but hold no Var elements, so they start with
            // no tiles.
            string profile =
                "<VELNONORDisplay AUTOCONNECT=\"1\"><Pages>" +
                "<Page TYPE=\"1\" NAME=\"Rows\"><Struct0 SIZE=\"1\" /></Page>" +
                "<Page TYPE=\"2\" NAME=\"Columns\"><Struct0 SIZE=\"1\" /></Page>" +
                "</Pages></VELNONORDisplay>";
            using (AppOnDevice app = new AppOnDevice(defaultProfile: profile))
            {
                foreach (string name in new[] { "Rows", "Columns" })
                {
                    Assert.Contains("Label '" + name + " (Default)'", app.Screen);
                    app.Do("tap Pages");
                    app.Do("tap Edit this page");
                    Assert.Contains("Label '" + name + " (Default)'", app.Do("tap OK"));
                    // Edit followed by OK leaves the page with exactly one tile.
                    Assert.Single(app.Tiles());
                    app.Do("tap Next");
                }
            }
        }

        [Fact]
        public void ANewPageIsNamedAndCancelDropsIt()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Do("tap OK");
                app.Do("tap Pages");
                // The new-page entry comes filled with 'Page1'; Cancel leaves one page in both the
                // view and the profile.
                Assert.Contains("Entry 'Page1'", app.Do("tap Add a new page"));
                app.Do("tap Cancel");
                Assert.Equal(1, app.Main.PagesCount());
                Assert.Equal(1, app.Profile.PageCount);
            }
        }

        [Fact]
        public void DeleteAsksFirstAndIsRefusedForTheOnlyPage()
        {
            using (AppOnDevice app = AppWithThreePages())
            {
                app.Do("tap Pages");
                Assert.Contains("'Are you sure you want to delete this page?'", app.Do("tap Delete this page"));
                // Deleting Third brings Second to the front.
                Assert.Contains("Label 'Second (Default)'", app.Do("tap Yes"));
                app.Do("tap Pages");
                app.Do("tap Delete this page");
                app.Do("tap Yes");
                app.Do("tap Pages");
                // With one page left, Delete is refused and the count stays 1.
                Assert.Contains("'You can't delete this page'", app.Do("tap Delete this page"));
                Assert.Equal(1, app.Profile.PageCount);
            }
        }

        [Fact]
        public void NightViewSwitchesTheTilesColoursAndTheMenuText()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Do("tap OK");
                // The menu item names the view it would switch to. Night sets every tile
                // background to black, and Day sets it back to white.
                Assert.Contains("Day View", app.Do("tap Night View"));
                Assert.All(app.Tiles(), t => Assert.Equal(Color.Black, t.VarBackColor));
                Assert.Contains("Night View", app.Do("tap Day View"));
                Assert.All(app.Tiles(), t => Assert.Equal(Color.White, t.VarBackColor));
            }
        }

        [Fact]
        public void APageAddedInNightViewGetsDayColoursAndShowsTheNightOnes()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Do("tap OK");
                app.Do("tap Night View");
                app.Do("tap Pages");
                app.Do("tap Add a new page");
                app.Do("type " + app.Number("Entry '") + " Night2");
                app.Do("pick " + app.Number("Picker 'Number of Rows'") + " 2");
                Assert.Contains("Label 'Night2 (Default)'", app.Do("tap OK"));

                Assert.Equal(2, app.Tiles().Count);
                // The new page shows night colours on screen, while its Var0 elements in the XML
                // keep the day ones and an empty BackNightColor. GetAttribute also gives "" for an
                // absent attribute.
                Assert.All(app.Tiles(), t => Assert.Equal(new[] { Color.Black, Color.White }, new[] { t.VarBackColor, t.VarForeColor }));
                Assert.All(app.Profile.XmlProfile.DocumentElement["Pages"].ChildNodes[1].SelectNodes("*/Var0").Cast<System.Xml.XmlElement>(), v =>
                {
                    Assert.Equal(new[] { "#FF808080", "#FFFFFFFF", "#FF000000", "" },
                        new[] { "BorderColor", "BackColor", "ForeColor", "BackNightColor" }.Select(v.GetAttribute));
                });
            }
        }

        [Fact]
        public void LockHidesToolbarAndTitleAndADoublePressAsksToUnlock()
        {
            using (AppOnDevice app = AppWithThreePages())
            {
                Assert.Contains("'To unlock, press twice the VOLUME UP or the VOLUME DOWN buttons'", app.Do("tap Lock"));
                // While locked, the screen has neither a toolbar nor any label.
                string locked = app.Do("tap Ok");
                Assert.DoesNotContain("toolbar:", locked);
                Assert.DoesNotContain("Label '", locked);

                // An alarm text still puts a label on the locked screen.
                app.Main.AlarmText = "Reef";
                Assert.Contains("Label '", app.Do("wait 10"));
                app.Main.AlarmText = "";

                // One press turns the page, here wrapping from Third to Page1; the press straight
                // after it asks to unlock.
                app.Do("volume up");
                Assert.Equal("Page1", app.Main.NameOfPage(app.Profile.FrontPage));
                Assert.Contains("dialog 'Warning' 'Do you want to unlock?'", app.Do("volume down"));
                Assert.Contains("toolbar:", app.Do("tap Yes"));
                Assert.False(app.Main.Locked);

                // After 1100 ms a single volume-down press turns back from Page1 and wraps to
                // Third.
                app.Do("wait 1100");
                app.Do("volume down");
                Assert.Equal("Third", app.Main.NameOfPage(app.Profile.FrontPage));
            }
        }
    }
}
