// Stand-in for the Velnonor data server (not to be had here): plays a tab-separated data file to a
// display over UDP with the project's own PDACommunication frames, and answers the display's
// registration, set-value and profile requests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PDALib;

namespace VelnonorServer
{
    public class VelnonorServer : IDisposable
    {
        readonly object myGate = new object();
        readonly PDACommunication myPDAComm = new PDACommunication(DeviceType.SERVER);
        readonly UdpClient myUdp;
        readonly IPEndPoint myDisplay;
        readonly string myHost;
        readonly string mySavedFile;
        readonly string myProfilesFolder;
        readonly List<string> myNames;
        readonly List<List<string>> myLines = new List<List<string>>();
        readonly Dictionary<string, string> myValues = new Dictionary<string, string>();
        readonly Dictionary<string, string> mySaved = new Dictionary<string, string>();
        readonly Timer myTimer;
        readonly Thread myReceiver;
        int myLine;
        bool mySendNames = true;
        volatile bool myRunning = true;

        /// <summary>
        /// Listens on port + 1 and sends to the display at address:port. The data file's first line
        /// holds the names; each further line is one set of values.
        /// </summary>
        public VelnonorServer(int port, string displayAddress, string host, string dataFile, string profilesFolder)
        {
            myHost = host;
            myProfilesFolder = profilesFolder;
            Directory.CreateDirectory(myProfilesFolder);
            string[] lines = File.ReadAllLines(dataFile).Where(l => l.Trim() != "").ToArray();
            myNames = lines[0].Split('\t').ToList();
            foreach (string line in lines.Skip(1))
            {
                myLines.Add(line.Split('\t').ToList());
            }
            mySavedFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), Path.GetFileNameWithoutExtension(dataFile) + ".saved.txt");
            if (File.Exists(mySavedFile))
            {
                foreach (string line in File.ReadAllLines(mySavedFile))
                {
                    string[] parts = line.Split(new[] { '\t' }, 2);
                    if (parts.Length == 2)
                    {
                        mySaved[parts[0]] = parts[1];
                    }
                }
            }
            myDisplay = new IPEndPoint(IPAddress.Parse(displayAddress), port);
            myUdp = new UdpClient(new IPEndPoint(IPAddress.Any, port + 1));
            myReceiver = new Thread(Receive) { IsBackground = true };
            myReceiver.Start();
            myTimer = new Timer(_ => Tick(), null, 0, 500);
        }

        public TextWriter Log { get; set; } = TextWriter.Null;

        void SendFrame(byte[] frame)
        {
            try
            {
                myUdp.Send(frame, frame.Length, myDisplay);
            }
            catch (Exception ex)
            {
                Log.WriteLine("send failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the names when they are new or asked for, then the next line of values, where a
        /// value set by the display, else a saved one, wins over the data file.
        /// </summary>
        void Tick()
        {
            lock (myGate)
            {
                if (mySendNames)
                {
                    SendFrame(myPDAComm.CodeOutNames(myHost, myNames));
                    mySendNames = false;
                }
                List<string> line = myLines.Count > 0 ? myLines[myLine] : new List<string>();
                myLine = (myLine + 1) % Math.Max(1, myLines.Count);
                List<string> values = new List<string>();
                for (int i = 0; i < myNames.Count; i++)
                {
                    string value = i < line.Count ? line[i] : "";
                    if (mySaved.TryGetValue(myNames[i], out string saved))
                    {
                        value = saved;
                    }
                    if (myValues.TryGetValue(myNames[i], out string set))
                    {
                        value = set;
                    }
                    values.Add(value);
                }
                SendFrame(myPDAComm.CodeOutValues(myHost, values));
            }
        }

        void Receive()
        {
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            while (myRunning)
            {
                byte[] data;
                try
                {
                    data = myUdp.Receive(ref sender);
                }
                catch
                {
                    continue;
                }
                foreach (string frame in Encoding.ASCII.GetString(data).Split('\0'))
                {
                    if (frame.Length > 0)
                    {
                        lock (myGate)
                        {
                            Handle(frame);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits "$TYPE,host,name,rest*HH" into type, name and rest, or gives null when the frame
        /// is not whole or its checksum does not match.
        /// </summary>
        static string[] Fields(string frame)
        {
            int star = frame.LastIndexOf('*');
            if (!frame.StartsWith("$") || star < 0 || star + 3 != frame.Length)
            {
                return null;
            }
            byte check = 0;
            foreach (byte b in Encoding.ASCII.GetBytes(frame.Substring(1, star - 1)))
            {
                check ^= b;
            }
            if (frame.Substring(star + 1) != check.ToString("X2"))
            {
                return null;
            }
            string[] parts = frame.Substring(1, star - 1).Split(new[] { ',' }, 4);
            return new[] { parts[0], parts.Length > 2 ? parts[2] : "", parts.Length > 3 ? parts[3] : "" };
        }

        void Handle(string frame)
        {
            string[] fields = Fields(frame);
            if (fields == null)
            {
                Log.WriteLine("dropped: " + frame);
                return;
            }
            Log.WriteLine("received: " + frame);
            string name = fields[1];
            string rest = fields[2];
            switch (fields[0])
            {
                case "FRCHK":
                    SendFrame(myPDAComm.CodeFrame(FrameType.FRACK, myHost));
                    break;
                case "FRGSN":
                    mySendNames = true;
                    break;
                case "FRSVA":
                    myValues[name] = rest;
                    if (!myNames.Contains(name))
                    {
                        myNames.Add(name);
                        mySendNames = true;
                    }
                    SendFrame(myPDAComm.CodeFrame(FrameType.FRRVA, myHost, name, rest));
                    break;
                case "FRESV":
                    mySaved[name] = myValues.TryGetValue(name, out string value) ? value : CurrentValue(name);
                    File.WriteAllLines(mySavedFile, mySaved.Select(p => p.Key + "\t" + p.Value));
                    break;
                case "FRDFP":
                    string[] profiles = Directory.GetFiles(myProfilesFolder, "*.xml").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray();
                    SendFrame(myPDAComm.CodeFrame(FrameType.FRMSG, myHost, "FRDFP", string.Join("\n", profiles)));
                    break;
                case "FRSFP":
                    File.WriteAllText(Path.Combine(myProfilesFolder, name + ".xml"), rest);
                    SendFrame(myPDAComm.CodeFrame(FrameType.FRMSG, myHost, "FRSFP", "Profile " + name + " saved on " + myHost));
                    break;
                case "FRLFP":
                    string file = Path.Combine(myProfilesFolder, name + ".xml");
                    string answer = File.Exists(file) ? File.ReadAllText(file) : "Error no profile " + name + " on " + myHost;
                    SendFrame(myPDAComm.CodeFrame(FrameType.FRMSG, myHost, "FRLFP", name + "##" + answer));
                    break;
            }
        }

        string CurrentValue(string name)
        {
            int index = myNames.IndexOf(name);
            int line = (myLine + Math.Max(1, myLines.Count) - 1) % Math.Max(1, myLines.Count);
            return index >= 0 && myLines.Count > 0 && index < myLines[line].Count ? myLines[line][index] : "";
        }

        /// <summary>
        /// A typed line: "send TYPE [FIELD [TEXT]]" sends one frame, TEXT being the rest of the line.
        /// </summary>
        public string Command(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || words[0] != "send" || !Enum.TryParse(words[1], out FrameType type))
            {
                return "usage: send TYPE [FIELD [TEXT]]";
            }
            byte[] frame;
            if (words.Length == 2)
            {
                frame = myPDAComm.CodeFrame(type, myHost);
            }
            else if (words.Length == 3)
            {
                frame = myPDAComm.CodeFrame(type, myHost, words[2]);
            }
            else
            {
                frame = myPDAComm.CodeFrame(type, myHost, words[2], words[3]);
            }
            lock (myGate)
            {
                SendFrame(frame);
            }
            return "sent " + Encoding.ASCII.GetString(frame, 0, frame.Length - 1);
        }

        public void Dispose()
        {
            myRunning = false;
            myTimer.Dispose();
            myUdp.Close();
        }

        public static void Main(string[] args)
        {
            int port = 50005;
            string to = "127.0.0.1";
            string host = "VELNONOR";
            string data = Path.Combine(AppContext.BaseDirectory, "Log0.txt");
            string profiles = Path.Combine(Directory.GetCurrentDirectory(), "VelnonorProfiles");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                    case "--to": to = args[i + 1]; break;
                    case "--host": host = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                    case "--profiles": profiles = args[i + 1]; break;
                }
            }
            using (VelnonorServer server = new VelnonorServer(port, to, host, data, profiles) { Log = Console.Out })
            {
                Console.WriteLine("Velnonor server " + host + ": sending to " + to + ":" + port + ", listening on " + (port + 1));
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim() != "")
                    {
                        Console.WriteLine(server.Command(line));
                    }
                }
            }
        }
    }
}
