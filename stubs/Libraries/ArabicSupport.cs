// Plain stand-in for the ArabicSupport library: Fix returns the text unchanged (shaping would outgrow all its callers).
namespace ArabicSupport
{
    public static class ArabicFixer
    {
        public static string Fix(string str) { return str; }
    }
}
