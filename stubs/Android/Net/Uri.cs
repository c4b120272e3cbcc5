// Stands in for android.net.Uri: keeps the text as given and reads its scheme, authority and encoded path.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string is_uri;
        Uri(string uri) { is_uri = uri; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => is_uri;

        int SchemeEnd { get { int i = is_uri.IndexOf(':'); return i > 0 && is_uri.IndexOfAny(new[] { '/', '?', '#' }, 0, i) < 0 ? i : -1; } }
        public string Scheme => SchemeEnd < 0 ? null : is_uri.Substring(0, SchemeEnd);
        bool Hierarchical => string.CompareOrdinal(is_uri, SchemeEnd + 1, "//", 0, 2) == 0;
        int PathStart => Hierarchical ? End(SchemeEnd + 3, "/?#") : SchemeEnd + 1;
        int End(int from, string chars) { int i = is_uri.IndexOfAny(chars.ToCharArray(), from); return i < 0 ? is_uri.Length : i; }

        public string Authority => Hierarchical ? is_uri.Substring(SchemeEnd + 3, PathStart - SchemeEnd - 3) : null;
        /// <summary>The path as written (not decoded); null for an opaque URI such as mailto:a@b.</summary>
        public string EncodedPath => SchemeEnd >= 0 && !Hierarchical ? null : is_uri.Substring(PathStart, End(PathStart, "?#") - PathStart);
    }
}
