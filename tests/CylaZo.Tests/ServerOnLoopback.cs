using System;
using System.IO;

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
        readonly VelnonorServer.VelnonorServer myServer;

        public ServerOnLoopback(string host, string data)
        {
            File.WriteAllText(Path.Combine(Folder, "data.txt"), data);
            myServer = new VelnonorServer.VelnonorServer(Port, "127.0.0.1", host, Path.Combine(Folder, "data.txt"), Folder);
        }

        public void Dispose()
        {
            myServer.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
