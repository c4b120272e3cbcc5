// Stands in for android.graphics: Color (an ARGB value), Bitmap and PorterDuff modes.
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int ii_argb;
        public Color(int argb) { ii_argb = argb; }
        public Color(int r, int g, int b) : this(unchecked((int)0xFF000000) | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF)) { }

        public byte R => (byte)(ii_argb >> 16);
        public byte G => (byte)(ii_argb >> 8);
        public byte B => (byte)ii_argb;
        public int ToArgb() => ii_argb;

        /// <summary>#RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            // Hex only; Android also takes names such as "red" and throws
            // IllegalArgumentException, not FormatException, on bad input.
            int li = int.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber);
            return new Color(colorString.Length == 7 ? unchecked((int)0xFF000000) | li : li);
        }
    }

    public class Bitmap : Java.Lang.Object { }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static readonly Mode SrcAtop = new Mode();
        }
    }
}
