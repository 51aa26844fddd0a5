// Stand-in for the iOS device's Foundation namespace (Xamarin.iOS is not to be had here): only the
// members that the iOS head calls.
using System;
using System.Collections.Generic;

namespace Foundation
{
    public class NSObject
    {
    }

    public class NSNumber : NSObject
    {
        public NSNumber(int value)
        {
            Int32Value = value;
        }

        public int Int32Value { get; }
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
