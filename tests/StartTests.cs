/*
 * Checks what a channel holds after Steam.Start, both with Steam running and with it not running.
 */
using Steamworks;

using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void SteamRunningSetsUpEveryMember()
        {
            // With Steam running, every member is set, and the SteamId comes back unchanged as
            // PlayerId's decimal string.
            var channel = Steam.Start(new SteamWorld { Running = true, SteamId = 76561197960287930 });

            Assert.True(channel.IsSetup);
            Assert.Equal("Steam", channel.Description.Name);
            Assert.True(channel.CloudArchive.IsSupported);
            Assert.NotNull(channel.Statistics);
            Assert.NotNull(channel.Achievement);
            Assert.NotNull(channel.DLC);
            Assert.Equal("76561197960287930", channel.PlayerId);
        }

        [Fact]
        public void SteamNotRunningLeavesChannelUnset()
        {
            // With Steam not running, IsSetup is false and every member is left null.
            var channel = Steam.Start(new SteamWorld { Running = false });

            Assert.False(channel.IsSetup);
            Assert.Null(channel.Description);
            Assert.Null(channel.CloudArchive);
            Assert.Null(channel.Statistics);
            Assert.Null(channel.Achievement);
            Assert.Null(channel.DLC);
            Assert.Null(channel.PlayerId);
        }
    }
}
