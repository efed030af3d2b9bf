using System.Collections;

using ProjectSchoolNs.ChannelNs.SteamNs;

using Steamworks;

using Xunit;

// Steam's state is static, as Steam's is, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class Steam
    {
        /// <summary>
        /// Resets Steam to the given world, then starts a channel on it as the game does.
        /// </summary>
        public static SteamChannel Start(SteamWorld world)
        {
            SteamWorld.Current = world;
            typeof(SteamManager).GetProperty(nameof(SteamManager.Initialized)).SetValue(null, false);
            SteamChannel channel = new SteamChannel();
            IEnumerator init = channel.InitAsync();
            while (init.MoveNext())
                SteamAPI.RunCallbacks();
            return channel;
        }
    }
}
