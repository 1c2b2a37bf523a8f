// Stands in for Android.Net.Uri: a parsed URI string.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public string Scheme => text.IndexOf(':') is var i and > 0 ? text[..i] : null;

        public override string ToString() => text;
    }
}
