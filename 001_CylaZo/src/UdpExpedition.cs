using System.Xml;
using Xamarin.Forms;

namespace CylaZo
{
    class UdpExpedition : DataConnection
    {
        public UdpExpedition(FDProfile profile, int key) : base(profile, key)
        {
            return;
        }

        public UdpExpedition(FDProfile profile, XmlElement srcElement) : base(profile, srcElement)
        {
            return;
        }

        public override void DecodeData(byte[] recvData)
        {
            base.DecodeData(recvData);

            // An empty packet still passes through base decoding but never opens the display's
            // data for writing.
            if (recvData.Length != 0)
                OpenWrite();

            for (int i = 0; i < recvData.Length; ++i)
            {
               
            }

            return;
        }
    }
}
