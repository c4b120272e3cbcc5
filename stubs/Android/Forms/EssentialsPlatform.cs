// Stands in for Xamarin.Essentials.Platform, the Android entry points of Xamarin.Essentials (its netstandard build has none).
namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>Nothing to set up: the app's Xamarin.Essentials is its netstandard build, which keeps no activity.</summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }

        /// <summary>Nothing to answer: no Xamarin.Essentials permission request is ever pending here.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}
