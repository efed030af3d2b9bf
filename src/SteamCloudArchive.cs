/*
 * Marks cloud archive support as available on Steam and adds no other behaviour.
 */
using FrameworkNs.ChannelNs.CloudArchiveNs;

namespace ProjectSchoolNs.ChannelNs.SteamNs
{
    public class SteamCloudArchive : ICloudArchiveChannelFunction
    {
        #region ICloudArchiveChannelFunction Members

        #region Properties.

        public bool IsSupported => true;

        #endregion

        #endregion
    }
}
