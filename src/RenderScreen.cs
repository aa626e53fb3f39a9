public static class RenderScreen
{
    // Keeps the letterbox bars on while set (the act card fade).
    public static bool OverrideLetterbox;
}
