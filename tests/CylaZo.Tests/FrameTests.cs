/*
 * Checks PDACommunication framing by encoding names and values with a SERVER instance and feeding
 * the bytes one at a time into a CLIENT whose ReadDevice is "H". Frames from that host fill
 * InNames, InDoubles and InStrings, with "x" read as 0. A frame from another host, or one with a
 * single byte altered, decodes to NONE and leaves the values alone.
 */
using System.Collections.Generic;
using PDALib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CylaZo.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Returns the type of the last completed frame, or NONE if no byte finished one, so a
        /// frame rejected at any byte reads as NONE.
        /// </summary>
        static FrameType Feed(PDACommunication client, byte[] frame)
        {
            FrameType last = FrameType.NONE;
            foreach (byte b in frame)
            {
                FrameType type = client.AddToDecode(b);
                if (type != FrameType.NONE)
                {
                    last = type;
                }
            }
            return last;
        }

        [Fact]
        public void NamesAndValuesFromTheReadHostFillTheLists()
        {
            PDACommunication server = new PDACommunication(DeviceType.SERVER);
            PDACommunication client = new PDACommunication(DeviceType.CLIENT) { ReadDevice = "H" };

            Assert.Equal(FrameType.FRLSN, Feed(client, server.CodeOutNames("H", new List<string> { "BS", "TWA" })));
            Assert.Equal(FrameType.FRLSV, Feed(client, server.CodeOutValues("H", new List<string> { "6.5", "x" })));

            Assert.Equal(new[] { "BS", "TWA" }, client.InNames);
            Assert.Equal(new[] { 6.5, 0 }, client.InDoubles);
            Assert.Equal(new[] { "6.5", "x" }, client.InStrings);
        }

        [Fact]
        public void FramesFromAnotherHostOrWithAWrongChecksumChangeNothing()
        {
            PDACommunication server = new PDACommunication(DeviceType.SERVER);
            PDACommunication client = new PDACommunication(DeviceType.CLIENT) { ReadDevice = "H" };
            Feed(client, server.CodeOutNames("H", new List<string> { "BS" }));
            Feed(client, server.CodeOutValues("H", new List<string> { "1" }));

            Assert.Equal(FrameType.NONE, Feed(client, server.CodeOutValues("OTHER", new List<string> { "2" })));
            byte[] broken = server.CodeOutValues("H", new List<string> { "3" });
            // Forces the byte two from the end to differ: '0' becomes '1' and anything else
            // becomes '0'.
            broken[broken.Length - 2] = (byte)(broken[broken.Length - 2] == (byte)'0' ? '1' : '0');
            Assert.Equal(FrameType.NONE, Feed(client, broken));

            Assert.Equal(new[] { 1.0 }, client.InDoubles);
            // A host whose frames are ignored is still recorded in AllDevices.
            Assert.Contains("OTHER", client.AllDevices);
        }
    }
}
