// Stand-in for the iOS device: one thread runs the app's main loop (queued actions, timers and the
// user's typed commands), the screen is printed after each command, and tests drive the same
// device in-process through Launch, Command and Pump.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UIKit;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.iOS
{
    public static class StandInDevice
    {
        class DeviceTimer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                StandInDevice.Post(() => d(state));
            }

            /// <summary>
            /// Runs the callback at once on the calling thread, whereas the iOS synchronization
            /// context runs a Send on the main thread.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }
        }

        static readonly object myGate = new object();
        static readonly object mySubscriber = new object();
        static readonly Queue<Action> myQueue = new Queue<Action>();
        static readonly List<DeviceTimer> myTimers = new List<DeviceTimer>();
        static readonly Queue<string> myInput = new Queue<string>();
        static bool myInputEnded;
        static Thread myMainThread;

        /// <summary>Pending alerts and action sheets, the oldest first; the user answers the first.</summary>
        public static readonly List<object> Dialogs = new List<object>();

        /// <summary>Device messages (such as a turn of the screen) printed with the next screen.</summary>
        public static readonly List<string> Notes = new List<string>();

        public static Application App { get; private set; }

        public static int Width { get; private set; } = 1024;

        public static int Height { get; private set; } = 768;

        public static bool OnMainThread => Thread.CurrentThread == myMainThread;

        internal static void Init()
        {
            myMainThread = Thread.CurrentThread;
            lock (myGate)
            {
                myQueue.Clear();
                myTimers.Clear();
            }
            Dialogs.Clear();
            Notes.Clear();
            Width = 1024;
            Height = 768;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            Device.PlatformServices = new StandInPlatformServices();
            // Always a tablet here, whereas an iPhone would report Phone.
            Device.SetIdiom(TargetIdiom.Tablet);
            Device.Info = new StandInDeviceInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            MessagingCenter.Unsubscribe<Page, AlertArguments>(mySubscriber, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(mySubscriber, "Xamarin.ShowActionSheet");
            // The alert and action sheet messages are only collected in Dialogs here, where the
            // iOS platform would show a native alert controller.
            MessagingCenter.Subscribe<Page, AlertArguments>(mySubscriber, "Xamarin.SendAlert", (page, args) => Dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(mySubscriber, "Xamarin.ShowActionSheet", (page, args) => Dialogs.Add(args));
        }

        /// <summary>
        /// Ends the app on the device as its process would end: its screen, dialogs, queued
        /// actions, timers and message subscriptions go.
        /// </summary>
        public static void Quit()
        {
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            lock (myGate)
            {
                myQueue.Clear();
                myTimers.Clear();
            }
            Dialogs.Clear();
            AVFoundation.AVAudioSession.Reset();
            App = null;
            Application.Current = null;
        }

        internal static void Show(Application application)
        {
            App = application;
        }

        /// <summary>
        /// Launches an app delegate on this thread, which becomes the device's main thread.
        /// </summary>
        public static void Launch(FormsApplicationDelegate appDelegate)
        {
            myMainThread = Thread.CurrentThread;
            appDelegate.FinishedLaunching(new UIApplication(), new Foundation.NSDictionary());
            Pump(100);
        }

        internal static void SetOrientation(UIInterfaceOrientation orientation)
        {
            int width = Width;
            if (orientation == UIInterfaceOrientation.Portrait || orientation == UIInterfaceOrientation.PortraitUpsideDown)
            {
                Width = 768;
                Height = 1024;
            }
            else if (orientation == UIInterfaceOrientation.LandscapeLeft || orientation == UIInterfaceOrientation.LandscapeRight)
            {
                Width = 1024;
                Height = 768;
            }
            if (Width != width)
            {
                Notes.Add("orientation " + orientation + ": screen " + Width + "x" + Height);
            }
        }

        public static void Post(Action action)
        {
            lock (myGate)
            {
                myQueue.Enqueue(action);
                Monitor.PulseAll(myGate);
            }
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (myGate)
            {
                myTimers.Add(new DeviceTimer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
                Monitor.PulseAll(myGate);
            }
        }

        /// <summary>
        /// Runs the actions queued so far, such as the layout passes that a layout asks for;
        /// tells whether there were any.
        /// </summary>
        internal static bool RunQueued()
        {
            List<Action> actions;
            lock (myGate)
            {
                actions = myQueue.ToList();
                myQueue.Clear();
            }
            foreach (Action action in actions)
            {
                action();
            }
            return actions.Count > 0;
        }

        /// <summary>
        /// Runs the main loop on this thread for the given time: queued actions and due timers.
        /// </summary>
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            PumpUntil(() => DateTime.UtcNow >= end, end);
        }

        static void PumpUntil(Func<bool> done, DateTime end)
        {
            while (true)
            {
                Action next = null;
                DeviceTimer timer = null;
                lock (myGate)
                {
                    if (myQueue.Count > 0)
                    {
                        next = myQueue.Dequeue();
                    }
                    else
                    {
                        DateTime now = DateTime.UtcNow;
                        timer = myTimers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                        if (timer == null)
                        {
                            if (done())
                            {
                                return;
                            }
                            DateTime wake = end;
                            if (myTimers.Count > 0)
                            {
                                DateTime due = myTimers.Min(t => t.Due);
                                if (due < wake)
                                {
                                    wake = due;
                                }
                            }
                            TimeSpan wait = wake - now;
                            if (wait > TimeSpan.FromSeconds(1))
                            {
                                wait = TimeSpan.FromSeconds(1);
                            }
                            if (wait > TimeSpan.Zero)
                            {
                                Monitor.Wait(myGate, wait);
                            }
                            continue;
                        }
                        myTimers.Remove(timer);
                    }
                }
                if (next != null)
                {
                    next();
                }
                else if (timer.Callback())
                {
                    lock (myGate)
                    {
                        // The next run is counted from when the callback returns, so a slow
                        // callback delays every later run, unlike an iOS repeating timer, which
                        // keeps its schedule.
                        timer.Due = DateTime.UtcNow + timer.Interval;
                        myTimers.Add(timer);
                    }
                }
            }
        }

        /// <summary>
        /// A press of the volume up or down button.
        /// </summary>
        internal static string PressVolume(string direction)
        {
            if (direction != "up" && direction != "down")
            {
                return "error: volume up or volume down";
            }
            bool changed = AVFoundation.AVAudioSession.SharedInstance().Press(direction == "up");
            return "volume " + AVFoundation.AVAudioSession.SharedInstance().OutputVolume.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + (changed ? "" : " (at its limit)");
        }

        /// <summary>
        /// Carries out one typed command, lets the app run a moment and returns the printed screen.
        /// </summary>
        public static string Command(string line)
        {
            string result = "";
            try
            {
                result = StandInScreen.Execute(line.Trim());
            }
            catch (Exception ex)
            {
                result = "error: " + ex.Message;
            }
            Pump(100);
            string screen = StandInScreen.Print();
            return result == "" ? screen : result + Environment.NewLine + screen;
        }

        /// <summary>
        /// The device loop for a person at a terminal: prints the screen, then reads commands until
        /// "quit" or the end of the input while the app runs.
        /// </summary>
        public static void RunConsole(TextReader input, TextWriter output)
        {
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lock (myGate)
                    {
                        myInput.Enqueue(line);
                        Monitor.PulseAll(myGate);
                    }
                }
                lock (myGate)
                {
                    myInputEnded = true;
                    Monitor.PulseAll(myGate);
                }
            });
            reader.IsBackground = true;
            reader.Start();
            output.Write(StandInScreen.Print());
            output.Flush();
            while (true)
            {
                PumpUntil(() => myInput.Count > 0 || myInputEnded, DateTime.MaxValue);
                string command;
                lock (myGate)
                {
                    if (myInput.Count == 0)
                    {
                        return;
                    }
                    command = myInput.Dequeue();
                }
                if (command.Trim() == "quit")
                {
                    return;
                }
                if (command.Trim() == "")
                {
                    continue;
                }
                output.WriteLine("> " + command);
                output.Write(Command(command));
                output.Flush();
            }
        }
    }
}
