/*
 * Android renderer for ImageCR: once the native view exists, it paints the element's Tint over the
 * picture with SrcAtop, so only the picture's opaque pixels take the colour.
 */
using LanmeVo;
using LanmeVo.Droid;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(ImageCR), typeof(cr_ImageRenderer))]
namespace LanmeVo.Droid {
    public class cr_ImageRenderer:ImageRenderer {
        public cr_ImageRenderer(Context context)
            : base(context) {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);


            if(Control != null) {
                //Set filter color here
                // v6.240
                ImageCR l_image = Element as ImageCR;
                // Forms colour channels run from 0 to 1 and are scaled and truncated to 0-255, so
                // 0.5 gives 127. Tint's alpha is dropped, so the filter colour is always opaque.
                int l_red = (int)(255d * l_image.Tint.R);
                int l_green = (int)(255d * l_image.Tint.G);
                int l_blue = (int)(255d * l_image.Tint.B);
                Android.Graphics.Color l_tint = new Android.Graphics.Color(l_red, l_green, l_blue);
                Control.SetColorFilter(l_tint, PorterDuff.Mode.SrcAtop);
            }
        }
    }
}
