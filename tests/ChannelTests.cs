/*
 * Tests the Steam channel's statistics, achievements, DLC and gamepad keyboard against a
 * SteamWorld whose fields the tests set and read directly. Each test works through the channel's
 * handles, then checks what they read and what reached the world's stored values.
 */
using System.Collections.Generic;

using ProjectSchoolNs.ChannelNs.SteamNs;

using Steamworks;

using UnityEngine;

using Xunit;

namespace Tests
{
    public class ChannelTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from this world and a
        /// fresh channel.
        /// </summary>
        private readonly SteamWorld world = new SteamWorld { Running = true };
        private readonly SteamChannel channel;

        public ChannelTests()
        {
            // The tests treat Kills as an int statistic starting at 3 and Distance as a float one
            // at 1.5, and read each only through the matching typed property.
            world.Stats["Kills"] = new SteamWorld.Stat(false, 3);
            world.Stats["Distance"] = new SteamWorld.Stat(true, 1.5);
            // Each achievement's progress comes from one statistic: Killer from Kills with limits
            // 1 to 10, and Walker from Distance with limits 0.5 to 42.5.
            world.Achievements["Killer"] = new SteamWorld.Achievement { ProgressStat = "Kills", MinProgress = 1, MaxProgress = 10 };
            world.Achievements["Walker"] = new SteamWorld.Achievement { ProgressStat = "Distance", MinProgress = 0.5, MaxProgress = 42.5 };
            channel = Steam.Start(world);
        }

        #region Statistics.

        [Fact]
        public void StatisticsAreReadAndEachWriteIsStored()
        {
            Assert.True(channel.Statistics.TryGetStatistics("Kills", out var kills));
            Assert.True(channel.Statistics.TryGetStatistics("Distance", out var distance));
            Assert.Equal(3, kills.IntValue);
            Assert.Equal(1.5f, distance.FloatValue);

            // Each setter is expected to store at once, so Stored changes without any StoreStats
            // call, and the same handles then read the new values.
            kills.IntValue = 7;
            distance.FloatValue = 2.25f;

            Assert.Equal(7, world.Stats["Kills"].Stored);
            Assert.Equal(2.25, world.Stats["Distance"].Stored);
            Assert.Equal(7, kills.IntValue);
        }

        [Fact]
        public void WrongTypeOrUnknownStatisticReadsZeroAndStoresNothing()
        {
            channel.Statistics.TryGetStatistics("Distance", out var distance);
            channel.Statistics.TryGetStatistics("Kills", out var kills);
            channel.Statistics.TryGetStatistics("Unknown", out var unknown);
            // The world's Value changes here without a store. If any wrong-type write below
            // triggered a store, Kills' Stored would move from 3 to 5 and the last check would
            // catch it.
            world.Stats["Kills"].Value = 5;

            // Distance is a float stat and Kills an int one, so each write uses the wrong type.
            // Unknown matches no stat, yet its handle still takes a write without failing.
            distance.IntValue = 9;
            kills.FloatValue = 9;
            unknown.IntValue = 9;

            Assert.Equal(0, distance.IntValue);
            Assert.Equal(0f, kills.FloatValue);
            Assert.Equal(0, unknown.IntValue);
            Assert.Equal(1.5, world.Stats["Distance"].Value);
            Assert.Equal(3, world.Stats["Kills"].Stored);
        }

        [Fact]
        public void EmptyNamesAreRefused()
        {
            // Empty and null names return false with a null out value, so the result must be
            // checked before the handle is used.
            Assert.False(channel.Statistics.TryGetStatistics("", out var statistics));
            Assert.Null(statistics);
            Assert.False(channel.Achievement.TryGetAchievement(null, out var achievement));
            Assert.Null(achievement);
        }

        [Fact]
        public void ProgressLimitsComeAsMinThenMaxOfTheirType()
        {
            // Progress limits are looked up by achievement name through the statistics side. Each
            // comes back only in the type of the statistic behind it, and the other type reads 0.
            channel.Statistics.TryGetStatistics("Killer", out var killer);
            channel.Statistics.TryGetStatistics("Walker", out var walker);

            Assert.Equal((1, 10), (killer.MinIntProgress, killer.MaxIntProgress));
            Assert.Equal((0.5f, 42.5f), (walker.MinFloatProgress, walker.MaxFloatProgress));
            Assert.Equal((0, 0), (walker.MinIntProgress, walker.MaxIntProgress));
            Assert.Equal((0f, 0f), (killer.MinFloatProgress, killer.MaxFloatProgress));
        }

        [Fact]
        public void StoreStatsStoresWhatWasSet()
        {
            world.Stats["Kills"].Value = 9;

            Assert.True(channel.Statistics.StoreStats());
            Assert.Equal(9, world.Stats["Kills"].Stored);
        }

        [Fact]
        public void StatisticsResetKeepsAchievementsAndAchievementResetClearsThem()
        {
            channel.Statistics.TryGetStatistics("Kills", out var kills);
            channel.Achievement.TryGetAchievement("Killer", out var killer);
            kills.IntValue = 8;
            killer.IsAchieved = true;

            // The statistics reset returns Kills to its starting 3, seen through the same handle,
            // but leaves Killer achieved. Only the achievement side's ResetAllStats clears
            // achievements, in the world's stored flags too.
            Assert.True(channel.Statistics.ResetAllStats());
            Assert.Equal(3, kills.IntValue);
            Assert.True(killer.IsAchieved);

            Assert.True(channel.Achievement.ResetAllStats());
            Assert.False(killer.IsAchieved);
            Assert.False(world.Achievements["Killer"].StoredAchieved);
        }

        #endregion

        #region Achievements.

        [Fact]
        public void AchievementIsSetAndClearedAndEachChangeIsStored()
        {
            Assert.True(channel.Achievement.TryGetAchievement("Killer", out var killer));
            Assert.False(killer.IsAchieved);

            killer.IsAchieved = true;
            Assert.True(killer.IsAchieved);
            Assert.True(world.Achievements["Killer"].StoredAchieved);

            killer.IsAchieved = false;
            Assert.False(killer.IsAchieved);
            Assert.False(world.Achievements["Killer"].StoredAchieved);

            killer.IsAchieved = true;
            // ClearAchievement takes a name and returns true for a known one. For a name the world
            // doesn't have, it returns false.
            Assert.True(channel.Achievement.ClearAchievement("Killer"));
            Assert.False(killer.IsAchieved);
            Assert.False(channel.Achievement.ClearAchievement("Unknown"));
        }

        [Fact]
        public void IconIsSteamsImagePixelForPixel()
        {
            // A 3 by 2 RGBA image has 24 bytes at 4 per pixel, so 6 pixels. Pixel i takes bytes
            // i*4 to i*4+3, so pixel 2, for instance, must read (9, 10, 11, 12).
            byte[] rgba = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
            world.Achievements["Killer"].Icon = world.AddImage(3, 2, rgba);
            channel.Achievement.TryGetAchievement("Killer", out var killer);

            var icon = Assert.IsType<Texture2D>(killer.Icon);

            Assert.Equal((3, 2), (icon.width, icon.height));
            var pixels = icon.GetPixels32();
            Assert.Equal(6, pixels.Length);
            for (int i = 0; i < pixels.Length; i++)
                Assert.Equal((rgba[i * 4], rgba[i * 4 + 1], rgba[i * 4 + 2], rgba[i * 4 + 3]), (pixels[i].r, pixels[i].g, pixels[i].b, pixels[i].a));
            // A second read hands back the same texture, so the icon is built once and then kept.
            Assert.Same(icon, killer.Icon);
        }

        [Fact]
        public void AchievementWithoutImageHasNoIconUntilALaterReadFindsOne()
        {
            channel.Achievement.TryGetAchievement("Walker", out var walker);
            // With no image the icon is null, and that absence isn't kept: once an image is added,
            // reading Icon again finds it.
            Assert.Null(walker.Icon);

            world.Achievements["Walker"].Icon = world.AddImage(1, 1, new byte[] { 9, 8, 7, 6 });

            Assert.NotNull(walker.Icon);
        }

        #endregion

        #region DLC.

        [Fact]
        public void OnlyDlcOwnedAndInstalledIsListedAndHad()
        {
            world.Dlcs.Add(new SteamWorld.Dlc { AppId = 501, Name = "Summer" });
            world.Dlcs.Add(new SteamWorld.Dlc { AppId = 502, Name = "Winter" });
            var dlcs = new List<ulong>();

            channel.DLC.GetAllDlc(dlcs, true);
            Assert.Empty(dlcs);
            Assert.False(channel.DLC.IsHaveDlc(502));

            // Installing only 502 makes it the one listed entry and the one IsHaveDlc accepts,
            // while 501 stays out.
            world.Dlcs[1].Installed = true;
            channel.DLC.GetAllDlc(dlcs, true);

            Assert.Equal(new ulong[] { 502 }, dlcs);
            Assert.True(channel.DLC.IsHaveDlc(502));
            Assert.False(channel.DLC.IsHaveDlc(501));
        }

        #endregion

        #region Gamepad keyboard.

        [Fact]
        public void SubmittedTextReachesTheLatestCallbackOnce()
        {
            // BigPicture lets the keyboard show. The typed text mixes Latin and Chinese
            // characters, so any loss in its encoding shows up in the comparison.
            world.BigPicture = true;
            world.TypedText = "Alice 爱丽丝";
            var first = new List<string>();
            var latest = new List<string>();

            channel.ShowGamepadTextInput("", false, true, "Name", 32, first.Add);
            // A second show before callbacks run replaces the first callback, so only latest
            // receives the text, once. Nothing arrives until SteamAPI.RunCallbacks.
            channel.ShowGamepadTextInput("", false, true, "Name", 32, latest.Add);
            Assert.Empty(latest);
            SteamAPI.RunCallbacks();

            Assert.True(world.KeyboardShown);
            Assert.Empty(first);
            Assert.Equal(new[] { "Alice 爱丽丝" }, latest);
        }

        [Fact]
        public void KeyboardShowsOnlyInBigPictureOrOnADeck()
        {
            world.TypedText = "text";
            var texts = new List<string>();

            // Neither BigPicture nor SteamDeck is set, so the keyboard isn't shown and no text
            // comes back. In the second attempt, a Steam Deck alone is enough.
            channel.ShowGamepadTextInput("", false, true, "Name", 32, texts.Add);
            SteamAPI.RunCallbacks();
            Assert.False(world.KeyboardShown);
            Assert.Empty(texts);

            world.SteamDeck = true;
            channel.ShowGamepadTextInput("", false, true, "Name", 32, texts.Add);
            SteamAPI.RunCallbacks();
            Assert.True(world.KeyboardShown);
            Assert.Equal(new[] { "text" }, texts);
        }

        [Fact]
        public void CancelOrHideCallsNothing()
        {
            world.BigPicture = true;
            var texts = new List<string>();

            // With no TypedText set, this keyboard is expected to give no text and leave the
            // callback uncalled.
            channel.ShowGamepadTextInput("", false, true, "Name", 32, texts.Add);
            SteamAPI.RunCallbacks();

            world.TypedText = "late";
            channel.ShowGamepadTextInput("", false, true, "Name", 32, texts.Add);
            // Hiding before callbacks run keeps the late text from ever reaching the callback,
            // though KeyboardShown stays true from the show.
            channel.HideGamepadTextInput();
            SteamAPI.RunCallbacks();

            Assert.True(world.KeyboardShown);
            Assert.Empty(texts);
        }

        #endregion
    }
}
