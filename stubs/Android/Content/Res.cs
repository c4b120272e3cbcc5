// Stands in for android.content.res: the configuration (night mode from the phone) and styled attributes of the app's theme.
using System;
using Android.StandIn;

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode { TypeNormal = 0x01, NightNo = 0x10, NightYes = 0x20 }

    public class Configuration : Java.Lang.Object
    {
        public UiMode UiMode => UiMode.TypeNormal | (Phone.Night ? UiMode.NightYes : UiMode.NightNo);
    }

    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration => new Configuration();
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly string[] im_values;
        internal TypedArray(string[] values) { im_values = values; }

        /// <summary>The colour at index (a #RRGGBB or #AARRGGBB value), or defValue when the theme has none.</summary>
        public int GetColor(int index, int defValue) => im_values[index] == null ? defValue : Android.Graphics.Color.ParseColor(im_values[index]).ToArgb();
        public void Recycle() { }
    }
}
