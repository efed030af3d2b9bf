/*
 * Bridges the framework's achievement interfaces to Steam's user stats API. SteamAchievement
 * passes request, clear, reset and store calls straight to SteamUserStats. It hands out one
 * SteamAchievementElement per name without checking that Steam knows that name. Each element reads
 * and writes its achievement state through Steam on every access and commits changes at once. The
 * icon is the only value an element keeps, built lazily from Steam's RGBA image data into a Unity
 * texture.
 */
using System;

using FrameworkNs.ChannelNs.AchievementNs;

using Steamworks;

namespace ProjectSchoolNs.ChannelNs.SteamNs
{
    public class SteamAchievement : IAchievementChannelFunction
    {
        #region IChannelFunction Members

        #region Properties.

        public bool IsSupported => true;

        #endregion

        #endregion

        #region IAchievementFunction Members

        public bool RequestCurrentStats()
        {
            return SteamUserStats.RequestCurrentStats();
        }
        public bool TryGetAchievement(string achievementName, out IAchievementElement achievementElement)
        {
            achievementElement = null;
            // Only null or empty names are rejected; any other name yields an element, even one
            // Steam does not know.
            if (string.IsNullOrEmpty(achievementName))
                return false;

            achievementElement = new SteamAchievementElement(achievementName);
            return true;
        }
        public bool ClearAchievement(string achievementName)
        {
            // Unlike the IsAchieved setter this does not call StoreStats, leaving the commit to a
            // later StoreStats call.
            return SteamUserStats.ClearAchievement(achievementName);
        }
        public bool ResetAllStats()
        {
            // Passing true resets achievements as well, while SteamStatistics.ResetAllStats passes
            // false.
            return SteamUserStats.ResetAllStats(true);
        }
        public bool StoreStats()
        {
            return SteamUserStats.StoreStats();
        }

        #endregion
    }

    public class SteamAchievementElement : IAchievementElement
    {
        #region IAchievementElement Members

        #region Properties.

        public string AchievementName
        {
            get => achievementName;
        }
        public bool IsAchieved
        {
            // A failed lookup and a locked achievement both read false.
            get => SteamUserStats.GetAchievement(achievementName, out bool value) && value;
            set
            {
                bool changed = value
                    ? SteamUserStats.SetAchievement(achievementName)
                    : SteamUserStats.ClearAchievement(achievementName);

                // Stores only after a successful set or clear, so each accepted assignment is
                // committed at once.
                if (changed)
                    SteamUserStats.StoreStats();
            }
        }
        public UnityEngine.Texture Icon
        {
            get
            {
                // Unity's truth test is false for null or destroyed textures; because failures
                // leave icon unset, each access retries creation.
                if (!icon)
                {
                    try
                    {
                        CreateIcon();
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }

                return icon;
            }
        }

        #endregion

        #endregion

        #region Methods.

        private void CreateIcon()
        {
            int iconHandle = SteamUserStats.GetAchievementIcon(achievementName);
            if (!SteamUtils.GetImageSize(iconHandle, out uint width, out uint height))
                return;

            // Sized at twice 4 bytes per pixel: a 64 by 64 icon gets 32768 bytes, of which the
            // loop reads the first 16384.
            uint length = 4 * height * width * 2;
            byte[] data = new byte[length];
            if (!SteamUtils.GetImageRGBA(iconHandle, data, (int)length))
                return;

            UnityEngine.Texture2D texture = new UnityEngine.Texture2D((int)width, (int)height);
            UnityEngine.Color32[] pixels = new UnityEngine.Color32[width * height];
            // Four consecutive bytes per pixel in R, G, B, A order; pixel 2 reads bytes 8 to 11.
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new UnityEngine.Color32
                {
                    r = data[i * 4],
                    g = data[i * 4 + 1],
                    b = data[i * 4 + 2],
                    a = data[i * 4 + 3],
                };

            texture.SetPixels32(pixels);
            texture.Apply();
            icon = texture;
        }

        #endregion

        #region Constructors.

        private readonly string achievementName;
        private UnityEngine.Texture icon;

        internal SteamAchievementElement(string achievementName
            )
        {
            this.achievementName = achievementName;
        }

        #endregion
    }
}
