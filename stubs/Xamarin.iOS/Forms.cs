// Stand-in for the Xamarin.Forms iOS platform (Xamarin.Forms.Platform.iOS is not to be had here):
// Forms.Init, the application delegate, and the platform services that run Xamarin.Forms on the
// stand-in device.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Foundation;
using UIKit;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.iOS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init()
        {
            StandInDevice.Init();
        }
    }
}

namespace Xamarin.Forms.Platform.iOS
{
    public class FormsApplicationDelegate : NSObject
    {
        /// <summary>
        /// Only returns true here. The Xamarin.Forms version also makes the window, shows the main
        /// page and throws unless LoadApplication came first.
        /// </summary>
        public virtual bool FinishedLaunching(UIApplication app, NSDictionary options)
        {
            return true;
        }

        /// <summary>
        /// Puts the application on the device's screen.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            StandInDevice.Show(application);
        }
    }

    class StandInPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !StandInDevice.OnMainThread;

        public string RuntimePlatform => Device.iOS;

        /// <summary>
        /// Always Light here, whereas the iOS platform follows the system's dark mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            StandInDevice.Post(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            StandInDevice.StartTimer(interval, callback);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Large:
                case NamedSize.Subtitle:
                    return 22;
                case NamedSize.Title:
                    return 28;
                default:
                    return 17;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, whereas the iOS platform maps the system color
        /// names to colors.
        /// </summary>
        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("The stand-in device has no network streams.");
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("The stand-in device has no isolated storage.");
        }

        public void OpenUriAction(Uri uri)
        {
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return StandInScreen.NativeSize(view, widthConstraint);
        }
    }

    class LoopTicker : Ticker
    {
        bool myEnabled;

        protected override void EnableTimer()
        {
            myEnabled = true;
            StandInDevice.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (myEnabled)
                {
                    SendSignals();
                }
                return myEnabled;
            });
        }

        protected override void DisableTimer()
        {
            myEnabled = false;
        }
    }

    class StandInDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => ScaledScreenSize;

        public override Size ScaledScreenSize => new Size(StandInDevice.Width, StandInDevice.Height);

        /// <summary>
        /// One here, so pixel and point sizes match; iOS uses the screen's scale, which is above 1
        /// on Retina screens.
        /// </summary>
        public override double ScalingFactor => 1;
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
