// Stand-in for the iOS device's Foundation namespace (Xamarin.iOS is not to be had here): only the
// members that the iOS head calls.
using System;
using System.Collections.Generic;

namespace Foundation
{
    public class NSObject
    {
        readonly List<KeyValuePair<string, Action<NSObservedChange>>> myObservers = new List<KeyValuePair<string, Action<NSObservedChange>>>();

        /// <summary>
        /// Key-value observing: the observer hears each new value of the key until disposed.
        /// </summary>
        public IDisposable AddObserver(string key, NSKeyValueObservingOptions options, Action<NSObservedChange> observer)
        {
            // The options argument is ignored here. Each observer hears only the new values passed
            // to DidChangeValue, and gets no old value, unlike Old on iOS.
            KeyValuePair<string, Action<NSObservedChange>> entry = new KeyValuePair<string, Action<NSObservedChange>>(key, observer);
            myObservers.Add(entry);
            return new Observation(() => myObservers.Remove(entry));
        }

        internal void DidChangeValue(string key, NSObject newValue)
        {
            foreach (KeyValuePair<string, Action<NSObservedChange>> entry in myObservers.ToArray())
            {
                if (entry.Key == key)
                {
                    entry.Value(new NSObservedChange(newValue));
                }
            }
        }

        sealed class Observation : IDisposable
        {
            readonly Action myRemove;

            public Observation(Action remove)
            {
                myRemove = remove;
            }

            public void Dispose()
            {
                myRemove();
            }
        }
    }

    [Flags]
    public enum NSKeyValueObservingOptions
    {
        New = 1,
        Old = 2,
    }

    public class NSObservedChange
    {
        public NSObservedChange(NSObject newValue)
        {
            NewValue = newValue;
        }

        public NSObject NewValue { get; }
    }

    public class NSNumber : NSObject
    {
        readonly double myValue;

        public NSNumber(int value)
        {
            myValue = value;
        }

        public NSNumber(float value)
        {
            myValue = value;
        }

        public int Int32Value => (int)myValue;

        public float FloatValue => (float)myValue;
    }

    public class NSString : NSObject
    {
        readonly string myValue;

        public NSString(string value)
        {
            myValue = value;
        }

        public override string ToString()
        {
            return myValue;
        }
    }

    public class NSDictionary : NSObject
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
