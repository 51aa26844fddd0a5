using System;
using System.IO;
using System.Text.RegularExpressions;

namespace CylaZo.Tests
{
    /// <summary>
    /// The Velnonor server stand-in on a free loopback port pair, playing the given data from a
    /// folder of its own, where it also keeps profiles and saved values.
    /// </summary>
    sealed class ServerOnLoopback : IDisposable
    {
        public readonly int Port = AppOnDevice.FreePortPair();
        public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        public readonly string Host;
        readonly VelnonorServer.VelnonorServer myServer;
        readonly StringWriter myLog = new StringWriter();

        public ServerOnLoopback(string host, string data)
        {
            Host = host;
            File.WriteAllText(Path.Combine(Folder, "data.txt"), data);
            myServer = new VelnonorServer.VelnonorServer(Port, "127.0.0.1", host, Path.Combine(Folder, "data.txt"), Folder) { Log = TextWriter.Synchronized(myLog) };
        }

        /// <summary>How many frames of the type the server has received.</summary>
        public int Received(string type)
        {
            lock (myLog)
            {
                return Regex.Matches(myLog.ToString(), "received: \\$" + type + ",").Count;
            }
        }

        public void Dispose()
        {
            myServer.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
