/*
 * Holds one shared Steam application id, built from an unsigned literal.
 */
using Steamworks;

namespace ProjectSchoolNs.ChannelNs.SteamNs
{
    public static class SteamConst
    {
        public static readonly AppId_t AppId = (AppId_t)0u;
    }
}
