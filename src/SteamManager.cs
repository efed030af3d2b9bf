using Steamworks;

namespace ProjectSchoolNs.ChannelNs.SteamNs
{
    /// <summary>
    /// Starts the Steam API once for the whole game.
    /// </summary>
    public static class SteamManager
    {
        public static bool Initialized { get; private set; }

        public static bool TryInitSteamManager()
        {
            if (!Initialized)
                Initialized = SteamAPI.Init();
            return Initialized;
        }
    }
}
