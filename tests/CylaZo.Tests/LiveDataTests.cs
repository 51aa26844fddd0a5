/*
 * Follows live data into the display, both from a loopback server and from frames handed straight
 * to a connection's DecodeData. The tests pin the connection's Status through silence, a NACK and
 * an ACK, and pin the text the tiles show: one decimal, or "-.-" for a value never received.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PDALib;
using Xamarin.Forms;
using Xunit;

namespace CylaZo.Tests
{
    public class LiveDataTests
    {
        static void Decode(DataConnection connection, byte[] frame)
        {
            connection.DecodeData(frame);
        }

        [Fact]
        public void ConnectingToTheServerShowsItsValuesOnTheTiles()
        {
            // The server content is a tab-separated line of names, then a line of values. 6.54
            // shows as 6.5 and 14.25 as 14.3, so this midpoint goes up.
            using (ServerOnLoopback server = new ServerOnLoopback("TESTBOAT", "BS\tTWA\tTWS\tTWD\n6.54\t42\t14.25\t225\n"))
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Connect(server);
                app.Do("tap OK");

                // WaitFor takes a regular expression, hence the escaped parentheses that
                // Assert.Contains leaves plain elsewhere.
                app.WaitFor("Label '- Page1 \\(Default\\) -'");
                app.WaitFor("Label 'Page1 \\(Default\\)'");
                Assert.Equal(new[] { "6.5", "42", "14.3", "225" }, app.Tiles().ConvertAll(t => t.VarValueString));
            }
        }

        [Fact]
        public void SilenceMakesNoDataUntilTheNextDatagram()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                DataConnection connection = app.Profile.DataSourceList[0];
                // Four checks without data still pass; the fifth returns false and sets "No Data".
                for (int i = 0; i < 4; i++)
                {
                    Assert.True(connection.CheckIncomingData());
                }
                Assert.False(connection.CheckIncomingData());
                Assert.Equal("No Data", connection.Status);

                // A single decoded byte is enough to return the connection to "Running" and make
                // the next check pass.
                Decode(connection, new byte[] { 36 });
                Assert.Equal("Running", connection.Status);
                Assert.True(connection.CheckIncomingData());
            }
        }

        [Fact]
        public void NackUnregistersUntilAnAckAndTheTitleTurnsRed()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                UdpVelnonorDisplay connection = app.ReadingHostH();
                PDACommunication server = new PDACommunication(DeviceType.SERVER);

                // A NACK frame unregisters the connection and sets the maximum-devices message;
                // checks keep failing until an ACK frame arrives.
                Decode(connection, server.CodeFrame(FrameType.FRNCK, "H"));
                Assert.Equal("Not Registered", connection.Status);
                Assert.Equal("You have reached the maximum number of devices connected", connection.Message);
                Assert.False(connection.CheckIncomingData());
                // The red title is polled with Until among the main content's logical children
                // rather than asserted at once.
                app.Until(() => app.Main.Content.LogicalChildren().Any(e => e is Label label && label.BackgroundColor == Color.Red), "a red title");

                Decode(connection, server.CodeFrame(FrameType.FRACK, "H"));
                Assert.Equal("Running", connection.Status);
                Assert.True(connection.CheckIncomingData());
            }
        }

        [Fact]
        public void ASingleValueReachesTheTileShowingItsName()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                UdpVelnonorDisplay connection = app.ReadingHostH();
                PDACommunication server = new PDACommunication(DeviceType.SERVER);

                // Only the TWS tile changes; BS keeps the placeholder for a value never received.
                Decode(connection, server.CodeFrame(FrameType.FRRVA, "H", "TWS", "12.34"));

                Assert.Equal("12.3", app.Tile("TWS").VarValueString);
                Assert.Equal("-.-", app.Tile("BS").VarValueString);
            }
        }
    }

    static class ElementExtensions
    {
        /// <summary>
        /// Reaches an element's children through the IElementController interface, which the
        /// red-title check uses to scan the main content.
        /// </summary>
        public static IEnumerable<Element> LogicalChildren(this Element element)
        {
            return ((IElementController)element).LogicalChildren;
        }
    }
}
