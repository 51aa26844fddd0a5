// Stand-in for Xamarin.Essentials: the served package's netstandard build throws
// NotImplementedInReferenceAssemblyException off a device. Only the member the app calls.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        // The stand-in device has no standby to prevent; the value is only kept.
        public static bool KeepScreenOn { get; set; }
    }
}
