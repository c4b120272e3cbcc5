// Stands in for android.widget.ImageView, the native view of the image renderers.
using Android.Graphics;

namespace Android.Widget
{
    public class ImageView : Java.Lang.Object
    {
        public ImageView(Android.Content.Context context) { }

        /// <summary>The tint set with SetColorFilter, null when none.</summary>
        public Color? ColorFilter { get; private set; }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
    }
}
