/*
 * Drives Expedition-type connections in two ways: through the app's connection screens, and by
 * calling DecodeData directly with sentences built by Sentence. The tests expect each field after
 * the first to pair up as a channel name and its value. A value that does not parse reads as 0,
 * and a sentence whose checksum does not match leaves the decoded lists as they were.
 */
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace CylaZo.Tests
{
    public class ExpeditionTests
    {
        /// <summary>
        /// Builds body, '*', then the XOR of every body byte as two upper-case hex digits. For "AB"
        /// that is 0x41 ^ 0x42 = 0x03, giving "AB*03". With goodChecksum false the low bit is
        /// flipped, giving "AB*02".
        /// </summary>
        static byte[] Sentence(string body, bool goodChecksum = true)
        {
            byte check = 0;
            foreach (byte b in Encoding.ASCII.GetBytes(body))
            {
                check ^= b;
            }
            return Encoding.ASCII.GetBytes(body + "*" + (goodChecksum ? check : (byte)(check ^ 1)).ToString("X2"));
        }

        [Fact]
        public void AnExpeditionConnectionFeedsATileChosenByChannel()
        {
            int port = AppOnDevice.FreePortPair();
            using (UdpClient boat = new UdpClient())
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Do("tap Add");
                app.Do("tap Yes");
                app.Do("pick #2 EXPEDITION");
                string portEntry = app.Number("Entry '50005'");
                app.Do("type " + portEntry + " 50005");
                // Search on 50005 is refused because that port is already taken, so the free port
                // is typed in only after the message is closed.
                Assert.Contains("'This port is already in use'", app.Do("tap Search"));
                app.Do("tap OK");
                app.Do("type " + portEntry + " " + port);
                app.Do("tap Search");
                byte[] datagram = Sentence("#BOAT,1,5.25,2,7");
                // Each poll sends a fresh copy before it checks the screen, so a datagram that
                // arrives before the search listens is followed by others. The label is matched
                // only up to the '*' that starts the checksum.
                app.Until(() => boat.Send(datagram, datagram.Length, "127.0.0.1", port) > 0 && app.Screen.Contains("Label '#BOAT,1,5.25,2,7*"), "the datagram in the box");
                app.Do("tap OK");
                Assert.Contains("Row 'NewConnection1' '" + port + "'", app.Do("tap NewConnection1"));
                app.Do("tap Edit");
                Assert.Contains("Row 'NewConnection1'", app.Do("tap OK"));
                app.Do("tap OK");

                // Points the tile's value at channel "1" of the new connection. The next sentence
                // carries 6.75 on that channel, and the tile shows it with one decimal as 6.8.
                app.Do("doubletap " + app.Number("ucVarValue"));
                app.Do("pick #2 NewConnection1");
                app.Do("tap Change Var");
                app.Do("tap 1");
                app.Do("tap OK");
                app.Do("tap Save");
                datagram = Sentence("#BOAT,1,6.75,2,7");
                app.Until(() => boat.Send(datagram, datagram.Length, "127.0.0.1", port) > 0 && app.Tile("1").VarValueString == "6.8", "6.8 on the tile");
            }
        }

        [Fact]
        public void ChannelsBecomeNamesAndFieldsThatDoNotParseReadZero()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                DataConnection expedition = app.Profile.CreateDataSource(1, 50017, "Exp");
                expedition.DecodeData(Sentence("#BOAT,3,1.5,17,x"));

                Assert.Equal(new[] { "3", "17" }, expedition.InNames);
                Assert.Equal(new[] { 1.5, 0 }, expedition.InDoubles);
                Assert.Equal(new[] { "1.5", "x" }, expedition.InStrings);
            }
        }

        [Fact]
        public void AWrongChecksumChangesNothing()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                DataConnection expedition = app.Profile.CreateDataSource(1, 50017, "Exp");
                expedition.DecodeData(Sentence("#BOAT,3,1.5"));
                expedition.DecodeData(Sentence("#BOAT,4,2.5", false));

                Assert.Equal(new[] { "3" }, expedition.InNames);
                Assert.Equal(new[] { 1.5 }, expedition.InDoubles.ToArray());
            }
        }
    }
}
