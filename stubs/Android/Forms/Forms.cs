// Stands in for Xamarin.Forms.Forms (Forms.Init) of the Xamarin.Forms Android platform.
using Android.StandIn;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>Gives Xamarin.Forms its Android services and registers the renderers and dependencies of the loaded assemblies.</summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            MainLoop.Start();
            FormsPlatform.Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(Phone.Idiom == "Tablet" ? TargetIdiom.Tablet : TargetIdiom.Phone);
            Device.Info = new AndroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            FormsPlatform.Init();
        }
    }
}
