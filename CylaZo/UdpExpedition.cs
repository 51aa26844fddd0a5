/*
 * Turns Expedition UDP packets into the connection's channel lists. DecodeData scans the raw bytes
 * for checksummed sentences and hands each valid one to DecodeSentence. DecodeSentence keeps
 * InNames, InDoubles and InStrings the same length and in step. Both constructors create these
 * lists empty before any packet can arrive.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Xamarin.Forms;

namespace CylaZo
{
    class UdpExpedition : DataConnection
    {
        public UdpExpedition(FDProfile profile, int key) : base(profile, key)
        {
            InitLists();
        }

        public UdpExpedition(FDProfile profile, XmlElement srcElement) : base(profile, srcElement)
        {
            InitLists();
        }

        void InitLists()
        {
            InNames = new List<string>();
            InDoubles = new List<double>();
            InStrings = new List<string>();
        }

        /// <summary>
        /// Expedition sends "#boat,channel,value[,channel,value...]*hh", hh being the uppercase hex
        /// XOR of the bytes from '#' up to '*'. A sentence whose checksum does not match is dropped.
        /// </summary>
        public override void DecodeData(byte[] recvData)
        {
            base.DecodeData(recvData);

            // An empty packet still passes through base decoding but never opens the display's
            // data for writing.
            if (recvData.Length != 0)
                OpenWrite();

            // start holds the index of the last '#' seen, or -1 outside a sentence. check XORs
            // every byte from that '#' on, and the '#' itself is included because it falls through
            // to the else branch.
            int start = -1;
            byte check = 0;
            for (int i = 0; i < recvData.Length; ++i)
            {
                if (recvData[i] == '#')
                {
                    start = i;
                    check = 0;
                }
                if (start < 0)
                {
                    continue;
                }
                // A '*' ends a sentence only when two bytes follow it; otherwise it is folded into
                // check. The hex bytes after it are then skipped, because start is -1.
                if (recvData[i] == '*' && i + 2 < recvData.Length)
                {
                    if (Encoding.ASCII.GetString(recvData, i + 1, 2) == check.ToString("X2"))
                    {
                        DecodeSentence(Encoding.ASCII.GetString(recvData, start + 1, i - start - 1));
                    }
                    start = -1;
                }
                else
                {
                    check ^= recvData[i];
                }
            }
        }

        /// <summary>
        /// The channel numbers become the names, their values InDoubles (0 where a value does not
        /// parse) and InStrings.
        /// </summary>
        void DecodeSentence(string sentence)
        {
            string[] fields = sentence.Split(',');
            List<string> names = new List<string>();
            List<string> values = new List<string>();
            // Field 0, the boat, is skipped, and a last field without a partner is dropped, so
            // "1,3,4.5,7" gives names [3] and values [4.5].
            for (int f = 1; f + 1 < fields.Length; f += 2)
            {
                names.Add(fields[f]);
                values.Add(fields[f + 1]);
            }
            // Any difference in the names, order included, resizes all three lists to the new
            // count, which keeps the indexed writes below in range.
            bool newNames = !names.SequenceEqual(InNames);
            if (newNames)
            {
                InNames.Clear();
                InNames.AddRange(names);
                InDoubles.Clear();
                InDoubles.AddRange(names.Select(n => 0d));
                InStrings.Clear();
                InStrings.AddRange(names.Select(n => ""));
            }
            for (int i = 0; i < values.Count; i++)
            {
                InStrings[i] = values[i];
                double value;
                InDoubles[i] = double.TryParse(values[i], NumberStyles.Float, NumberFormat, out value) ? value : 0;
            }
            if (newNames)
            {
                UpdateNames();
            }
            UpdateValues();
        }
    }
}
