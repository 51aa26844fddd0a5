// Stand-in for the iOS device's UIKit namespace (Xamarin.iOS is not to be had here): starting the
// app delegate on the stand-in device, and the device's orientation.
using System;
using System.Linq;
using System.Reflection;
using Foundation;
using Xamarin.Forms.Platform.iOS;

namespace UIKit
{
    public enum UIInterfaceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeRight = 3,
        LandscapeLeft = 4,
    }

    public class UIApplication : NSObject
    {
        /// <summary>
        /// Creates the class registered under delegateName, launches it on the stand-in device and
        /// runs the device loop on this thread until "quit" or the end of the input.
        /// </summary>
        public static void Main(string[] args, string principalClassName, string delegateClassName)
        {
            Type delegateType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .First(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == delegateClassName);
            StandInDevice.Launch((FormsApplicationDelegate)Activator.CreateInstance(delegateType));
            StandInDevice.RunConsole(Console.In, Console.Out);
            Environment.Exit(0);
        }
    }

    public class UIDevice : NSObject
    {
        public static UIDevice CurrentDevice { get; } = new UIDevice();

        public void SetValueForKey(NSObject value, NSString key)
        {
            if (key.ToString() == "orientation" && value is NSNumber number)
            {
                StandInDevice.SetOrientation((UIInterfaceOrientation)number.Int32Value);
            }
        }
    }
}
