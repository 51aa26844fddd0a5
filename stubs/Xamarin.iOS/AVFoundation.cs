// Stand-in for the iOS device's AVFoundation namespace (Xamarin.iOS is not to be had here): the
// audio session whose output volume the device's volume buttons change.
using Foundation;

namespace AVFoundation
{
    public class AVAudioSession : NSObject
    {
        static AVAudioSession myShared = new AVAudioSession();

        public static AVAudioSession SharedInstance()
        {
            return myShared;
        }

        /// <summary>A new session, with no observers, for the next app on the device.</summary>
        internal static void Reset()
        {
            myShared = new AVAudioSession();
        }

        public float OutputVolume { get; private set; } = 0.5f;

        public NSError SetActive(bool active)
        {
            return null;
        }

        /// <summary>
        /// A press of a volume button moves the volume one step of sixteen; at either end it stays
        /// and nobody hears of it, as on the device.
        /// </summary>
        internal bool Press(bool up)
        {
            float volume = System.Math.Max(0f, System.Math.Min(1f, OutputVolume + (up ? 0.0625f : -0.0625f)));
            if (volume == OutputVolume)
            {
                return false;
            }
            OutputVolume = volume;
            DidChangeValue("outputVolume", new NSNumber(volume));
            return true;
        }
    }
}

namespace Foundation
{
    public class NSError : NSObject
    {
    }
}
