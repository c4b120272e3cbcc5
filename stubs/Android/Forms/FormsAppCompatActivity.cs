// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity, the activity that hosts a Xamarin.Forms application.
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>Makes the application current, starts it and shows its MainPage.</summary>
        protected void LoadApplication(Application application) => FormsPlatform.Load(application, this);
    }
}
