internal static class PlatformHelper
{
    // Returns true if the game is being run from Steam
    [ExposedFunction("Platform/Is Steam")]
    private static bool PlatformIsSteam()
    {
#if STEAMWORKS
        return true;
#else
        return false;
#endif
    }
}
