/*
 * Loads test profiles into the display app and drives tiles through frames coded as the server
 * would send them, passed straight to the first data source. The tests then check shown values,
 * bar colours and scaling, option limits, horizon drawing, the configure, save and restart path,
 * and a value set through a loopback server. Each test disposes its own app. The restart test
 * hands one folder to two apps, so the second reads what the first saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CylaZo.UserControls;
using PDALib;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace CylaZo.Tests
{
    public class TileTests
    {
        /// <summary>
        /// One page holds nine tile kinds. HEEL's bar runs from 0 to 30, turning yellow from 10 and
        /// red from 20. HDG takes its roll and pitch from HEEL and TRIM. MODE has three options,
        /// and REMOTEHOST H matches the host the frames below are coded for.
        /// </summary>
        const string KindsProfile =
            "<VELNONORDisplay AUTOCONNECT=\"1\" LOCKED=\"0\" FRONTPAGE=\"0\">" +
            "<Sources><VelnonorDisplayUdp SRCTYPE=\"0\" KEY=\"0\" PORT=\"50005\" TIMEOUT=\"4\" AUTORUNNING=\"0\" REMOTEHOST=\"H\" /></Sources>" +
            "<Pages><Page TYPE=\"0\" NAME=\"Kinds\">" +
            "<Struct0 SIZE=\"1\"><Var0 NAME=\"BS\" ALIAS=\"BS\" DECIMAL=\"1\" TYPE=\"0\" SIZE=\"1\" />" +
            "<Var1 NAME=\"UTC\" ALIAS=\"UTC\" DECIMAL=\"0\" TYPE=\"1\" SIZE=\"1\" />" +
            "<Var2 NAME=\"ELAPSED\" ALIAS=\"T\" DECIMAL=\"0\" TYPE=\"2\" SIZE=\"1\" /></Struct0>" +
            "<Struct1 SIZE=\"1\"><Var0 NAME=\"HEEL\" ALIAS=\"HEEL\" DECIMAL=\"0\" TYPE=\"4\" SIZE=\"1\" MinValue=\"0\" MaxValue=\"30\" NumColors=\"2\" Color1=\"#FFFFFF00\" Value1=\"10\" Color2=\"#FFFF0000\" Value2=\"20\" />" +
            "<Var1 NAME=\"TRIM\" ALIAS=\"TRIM\" DECIMAL=\"1\" TYPE=\"5\" SIZE=\"1\" />" +
            "<Var2 NAME=\"HDG\" ALIAS=\"AH\" DECIMAL=\"0\" TYPE=\"21\" SIZE=\"1\" RollVar=\"HEEL\" PitchVar=\"TRIM\" /></Struct1>" +
            "<Struct2 SIZE=\"1\"><Var0 NAME=\"MODE\" ALIAS=\"MODE\" DECIMAL=\"0\" TYPE=\"11\" SIZE=\"1\" NumOptions=\"3\" Option1=\"Off\" Option2=\"Auto\" Option3=\"Wind\" />" +
            "<Var1 NAME=\"TARGET\" ALIAS=\"TGT\" DECIMAL=\"1\" TYPE=\"16\" SIZE=\"1\" />" +
            "<Var2 NAME=\"ALARMS\" ALIAS=\"ALARMS\" DECIMAL=\"3\" TYPE=\"18\" SIZE=\"1\" /></Struct2>" +
            "</Page></Pages></VELNONORDisplay>";

        static AppOnDevice AppWithEveryKind()
        {
            return new AppOnDevice(defaultProfile: KindsProfile);
        }

        /// <summary>
        /// Decodes the frame in process with no network, so the profile must have a source at index
        /// 0.
        /// </summary>
        static void Send(AppOnDevice app, byte[] frame)
        {
            app.Profile.DataSourceList[0].DecodeData(frame);
        }

        [Fact]
        public void EveryKindShowsItsValueFromTheDataAndDrawsIt()
        {
            using (AppOnDevice app = AppWithEveryKind())
            {
                PDACommunication server = new PDACommunication(DeviceType.SERVER);
                // The values frame below gives eight values in the same order as these names.
                // ALARMS is not named here and arrives only in its own FRRST frame.
                Send(app, server.CodeOutNames("H", new List<string> { "BS", "UTC", "ELAPSED", "HEEL", "TRIM", "HDG", "MODE", "TARGET" }));
                Send(app, server.CodeOutValues("H", new List<string> { "6.54", "123456", "3725", "15", "1.25", "270", "1.7", "3.5" }));
                Send(app, server.CodeFrame(FrameType.FRRST, "H", "ALARMS", "3600\t0\t0\t12.5\tOVERHEEL\t1\t110\t25\t105\t24"));
                Send(app, server.CodeOutValues("H", new List<string> { "6.54", "123456", "3725", "15", "1.25", "270", "1.7", "3.5" }));
                app.Do("wait 200");

                Dictionary<string, ucVar> tiles = app.Tiles().ToDictionary(t => t.VarName);
                // Each expected value follows from its input and decimals: 6.54 gives 6.5 and 1.25
                // gives 1.3. 123456 reads as 12:34:56, and 3725 seconds is 1 h 2 min 5 s, so
                // 01:02:05.
                Assert.Equal("6.5", tiles["BS"].VarValueString);
                Assert.Equal("12:34:56", tiles["UTC"].VarValueString);
                Assert.Equal("01:02:05", tiles["ELAPSED"].VarValueString);
                Assert.Equal("15", tiles["HEEL"].VarValueString);
                Assert.Equal("1.3", tiles["TRIM"].VarValueString);
                Assert.Equal(270, tiles["HDG"].VarValueDouble);
                // A MODE value of 1.7 shows Auto, the second option.
                Assert.Equal("Auto", tiles["MODE"].VarValueString);
                Assert.Equal("3.5", tiles["TARGET"].VarValueString);
                Assert.Equal("OVERHEEL ", app.Main.AlarmText);
                Assert.Matches("Label '(! )?OVERHEEL ", app.Screen);
                Assert.All(tiles.Values, t => Assert.NotNull(t.VarPicture.Snapshot));
            }
        }

        [Fact]
        public void BarColourBandsAndLimits()
        {
            using (AppOnDevice app = AppWithEveryKind())
            {
                ucVarBar bar = (ucVarBar)app.Tile("HEEL");
                // 5 is below Value1 of 10, so the bar keeps the tile's foreground colour. 15 lies
                // in the first band and turns yellow, and 25 passes Value2 of 20 and turns red.
                bar.UpdateValue(5, "5");
                Assert.Equal(bar.VarForeColor.ToSKColor(), bar.BarColor());
                bar.UpdateValue(15, "15");
                Assert.Equal(new SKColor(255, 255, 0), bar.BarColor());
                bar.UpdateValue(25, "25");
                Assert.Equal(new SKColor(255, 0, 0), bar.BarColor());

                // Over 300 pixels for the range 0 to 30, 15 maps to 15/30 × 300 = 150. -5 and 45
                // are clamped to 0 and 300.
                Assert.Equal(0, bar.Interpolate(-5, 300));
                Assert.Equal(150, bar.Interpolate(15, 300));
                Assert.Equal(300, bar.Interpolate(45, 300));
                // With a maximum of 0 the range is empty, and Interpolate returns -1.
                bar.MaxValue = 0;
                Assert.Equal(-1, bar.Interpolate(15, 300));
            }
        }

        [Fact]
        public void ASelectTileKeepsItsOptionCountWithinItsOptions()
        {
            foreach (string count in new[] { "12", "x" })
            {
                using (AppOnDevice app = new AppOnDevice(defaultProfile: KindsProfile.Replace("NumOptions=\"3\"", "NumOptions=\"" + count + "\"")))
                {
                    ucVar select = app.Tile("MODE");
                    select.UpdateValue(11, "11");
                    // With 12 options, value 11 shows Option10 and saving writes 10. With the
                    // unparsable count, the tile shows Auto and saving writes 2.
                    Assert.Equal(count == "x" ? "Auto" : "Option10", select.VarValueString);
                    app.Do("doubletap " + app.Number("ucVarSelect"));
                    app.Do("tap Config Variable");
                    app.Do("tap Save");
                    Assert.Contains("NumOptions=\"" + (count == "x" ? 2 : 10) + "\"", app.Profile.XmlProfile.OuterXml);
                }
            }
        }

        [Fact]
        public void ABandValueThatDoesNotParseReadsZero()
        {
            // Value1 of x reads as zero, so 5 already lies in the first band and turns yellow, and
            // drawing still succeeds.
            using (AppOnDevice app = new AppOnDevice(defaultProfile: KindsProfile.Replace("Value1=\"10\"", "Value1=\"x\"")))
            {
                ucVarBar bar = (ucVarBar)app.Tile("HEEL");
                bar.UpdateValue(5, "5");
                Assert.Equal(new SKColor(255, 255, 0), bar.BarColor());
                Assert.NotNull(bar.VarPicture.Snapshot);
            }
        }

        [Fact]
        public void ASquareHorizonCoversTheSidesOfItsSquareAfterATurn()
        {
            string profile =
                "<VELNONORDisplay AUTOCONNECT=\"1\"><Pages><Page TYPE=\"0\" NAME=\"Horizon\"><Struct0 SIZE=\"1\">" +
                "<Var0 NAME=\"HDG\" ALIAS=\"AH\" DECIMAL=\"0\" TYPE=\"21\" SIZE=\"1\" ShapeType=\"2\" BorderColor=\"#FF808080\" /></Struct0></Page>" +
                "<Page TYPE=\"0\" NAME=\"Tall\" ORIENTATION=\"1\" /></Pages></VELNONORDisplay>";
            using (AppOnDevice app = new AppOnDevice(defaultProfile: profile))
            {
                // After this key sequence the horizon must draw taller than wide, with the
                // #FF808080 border two pixels below the middle of the top edge.
                app.Do("volume down");
                app.Do("wait 1100");
                app.Do("volume up");
                ucVar horizon = app.Tile("HDG");
                horizon.UpdateValue(90, "90");
                app.Do("wait 100");
                SKBitmap drawing = SKBitmap.FromImage(horizon.VarPicture.Snapshot);
                Assert.True(drawing.Height > drawing.Width);
                Assert.Equal(new SKColor(128, 128, 128), drawing.GetPixel(drawing.Width / 2, 2));
            }
        }

        [Fact]
        public void ATileIsConfiguredSavedAndKeptAcrossARestartAndCancelLeavesIt()
        {
            // The folder outlives the first app so the second app loads its saved profile. It is
            // deleted by hand at the end.
            string folder = Directory.CreateTempSubdirectory().FullName;
            using (AppOnDevice app = new AppOnDevice(folder))
            {
                // Only names are sent, giving BS, TWA and HEEL to choose from.
                app.ReadingHostH().DecodeData(new PDACommunication(DeviceType.SERVER).CodeOutNames("H", new List<string> { "BS", "TWA", "HEEL" }));
                app.Do("doubletap " + app.Number("ucVarValue"));
                app.Do("pick " + app.Number("Picker '' = 'NORMAL'") + " BAR_H");
                app.Do("type " + app.Number("Entry '0.0'") + " ");
                app.Do("tap Change Var");
                // Typing he filters the list, so BS drops out while HEEL stays to be tapped.
                app.Do("type " + app.Number("Entry ''") + " he");
                Assert.DoesNotContain("Row 'BS'", app.Screen);
                app.Do("tap HEEL");
                app.Do("tap OK");
                app.Do("toggle " + app.Number("Switch off"));
                // Sets alias Heel, two decimals and a non-white back colour, all of which the
                // second app checks after reloading.
                app.Do("type " + app.Number("Entry 'HEEL'", 2) + " Heel");
                app.Do("pick " + app.Number("Picker '' = '1'") + " 2");
                app.Do("tap " + app.Number("Frame (tap) #FFFFFFFF"));
                app.Do("tap <");
                app.Do("tap OK");
                Assert.DoesNotContain("Frame (tap) #FFFFFFFF", app.Screen);
                Assert.Contains("ucVarBarH (double tap)", app.Screen);
                app.Do("tap Save");
                Assert.IsType<ucVarBarH>(app.Tiles()[0]);

                app.Do("doubletap " + app.Number("ucVarBarH"));
                // Held only weakly, so the test can show the form was released after Cancel. The
                // ALARM pick is dropped with it.
                WeakReference form = app.FormHeldWeakly();
                app.Do("pick " + app.Number("Picker '' = 'BAR_H'") + " ALARM");
                app.Do("tap Cancel");
                Assert.True(app.Dropped(form));
            }
            using (AppOnDevice app = new AppOnDevice(folder))
            {
                app.Do("tap OK");
                ucVar tile = app.Tile("HEEL");
                Assert.IsType<ucVarBarH>(tile);
                Assert.Equal("Heel", tile.VarAlias);
                Assert.Equal(2, tile.VarDecimals);
                Assert.NotEqual(Color.White, tile.VarBackColor);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ASetValueGoesToTheServerAndComesBackOnTheTile()
        {
            // The server plays one row, BS 6.5 and TWA 40, for host SRV.
            using (ServerOnLoopback server = new ServerOnLoopback("SRV", "BS\tTWA\n6.5\t40\n"))
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Connect(server);
                app.Do("tap OK");
                app.Do("doubletap " + app.Number("ucVarValue"));
                app.Do("pick " + app.Number("Picker '' = 'NORMAL'") + " SET_VALUE");
                app.Do("tap Save");
                app.WaitFor("ucVarSet");

                app.Do("doubletap " + app.Number("ucVarSet"));
                Assert.Contains("== Set a new value", app.Screen);
                app.Do("type " + app.Number("Entry '") + " 8.5");
                // The typed 8.5 must still be in the entry after this message is sent from the
                // main page.
                MessagingCenter.Send(app.Main, "1");
                Assert.Contains("Entry '8.5'", app.Do("wait 100"));
                app.Do("toggle " + app.Number("Switch off"));
                app.Do("tap Set Value");
                app.WaitFor("Label 'Page1");
                // The value must appear on the tile and reach the server as exactly one FRESV
                // frame, which the server saves as BS and 8.5.
                app.Until(() => app.Tile("BS").VarValueString == "8.5", "8.5 on the tile");
                app.Until(() => server.Received("FRESV") == 1, "the value saved");
                Assert.Equal("BS\t8.5", File.ReadAllText(Path.Combine(server.Folder, "data.saved.txt")).Trim());

                app.Do("doubletap " + app.Number("ucVarSet"));
                Assert.Contains("== Config var BS", app.Do("tap Config Variable"));
            }
        }
    }
}
