using System;
using AVFoundation;
using UIKit;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

namespace CylaZo.iOS
{
	// The name of the Application delegate is significant. It is the name
	// that is used at runtime to instantiate the AppDelegate for this application.

public class Application {

		/// <summary>
		/// Entry point; the third argument must match the Register name below, so renaming either
		/// breaks launch.
		/// </summary>
		static void Main(string[] args) {
			UIApplication.Main(args, null, "AppDelegate");
		}
	}

	[Register("AppDelegate")]
	public class AppDelegate : FormsApplicationDelegate

	{
		// Kept for as long as the app runs, so the volume buttons stay observed.
		IDisposable myVolumeObserver;
		float myVolume;
		DateTime myLastPress = DateTime.MinValue;

		public override bool FinishedLaunching(UIApplication app, NSDictionary options)
		{
			// Forms must be initialized before subscribing or loading App.
			global::Xamarin.Forms.Forms.Init();


			// Message "2" forces landscape, "1" portrait, "0" unknown; only messages sent by a
			// MainPage are received.
			MessagingCenter.Subscribe<MainPage>(this, "2", (sender) =>
			{
				var value = new NSNumber((int)UIInterfaceOrientation.LandscapeLeft);
				UIDevice.CurrentDevice.SetValueForKey(value, new NSString("orientation"));
			}
			);
			MessagingCenter.Subscribe<MainPage>(this, "1", (sender) =>
			{
				var value = new NSNumber((int)UIInterfaceOrientation.Portrait);
				UIDevice.CurrentDevice.SetValueForKey(value, new NSString("orientation"));
			}
			);

			MessagingCenter.Subscribe<MainPage>(this, "0", (sender) =>
			{
				var value = new NSNumber((int)UIInterfaceOrientation.Unknown);
				UIDevice.CurrentDevice.SetValueForKey(value, new NSString("orientation"));
			}
			);

			// The volume buttons reach MainPage as "VolumePressed": a rise is "Up", a fall "Down",
			// and a press within a second of the previous one "Double", which asks to unlock.
			AVAudioSession session = AVAudioSession.SharedInstance();
			session.SetActive(true);
			myVolume = session.OutputVolume;
			myVolumeObserver = session.AddObserver("outputVolume", NSKeyValueObservingOptions.New, (change) =>
			{
				float volume = ((NSNumber)change.NewValue).FloatValue;
				string press = volume > myVolume ? "Up" : "Down";
				if (DateTime.UtcNow - myLastPress < TimeSpan.FromSeconds(1))
				{
					press = "Double";
				}
				myVolume = volume;
				myLastPress = DateTime.UtcNow;
				MessagingCenter.Send(Xamarin.Forms.Application.Current, "VolumePressed", press);
			}
			);

			// Loaded after subscribing so messages sent during startup are not missed.
			LoadApplication(new App());

			return base.FinishedLaunching(app, options);
		}
	}
}
