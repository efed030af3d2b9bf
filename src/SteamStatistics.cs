/*
 * Maps the framework's statistics interfaces onto Steam user stats. SteamStatistics passes
 * requests, resets and stores to SteamUserStats. It creates a SteamStatisticsElement for any
 * non-empty name without checking that the name exists. Elements keep only the name: every read
 * queries Steam and falls back to zero when the call fails, and every successful write is stored
 * at once.
 */
using FrameworkNs.ChannelNs.StatisticsNs;

using Steamworks;

namespace ProjectSchoolNs.ChannelNs.SteamNs
{
    public class SteamStatistics : IStatisticsChannelFunction
    {
        #region IChannelFunction Members

        #region Properties.

        public bool IsSupported => true;

        #endregion

        #endregion

        #region IStatisticsFunction Members

        public bool RequestCurrentStats()
        {
            return SteamUserStats.RequestCurrentStats();
        }
        public bool TryGetStatistics(string statisticsName, out IStatisticsElement statisticsElement)
        {
            if (string.IsNullOrEmpty(statisticsName))
            {
                statisticsElement = null;
                return false;
            }
            statisticsElement = new SteamStatisticsElement(statisticsName);
            return true;
        }
        public bool ResetAllStats()
        {
            // False keeps achievements, unlike SteamAchievement.ResetAllStats which resets them
            // too.
            return SteamUserStats.ResetAllStats(false);
        }
        public bool StoreStats()
        {
            return SteamUserStats.StoreStats();
        }

        #endregion
    }

    public class SteamStatisticsElement : IStatisticsElement
    {
        #region IStatisticsElement Members

        #region Properties.

        public string StatisticsName => statisticsName;

        public int IntValue
        {
            // A zero value and a failed lookup read the same.
            get => SteamUserStats.GetStat(statisticsName, out int value) ? value : 0;
            set
            {
                // StoreStats runs only when SetStat succeeds, committing each accepted value at
                // once.
                if (SteamUserStats.SetStat(statisticsName, value))
                    SteamUserStats.StoreStats();
            }
        }
        public float FloatValue
        {
            get => SteamUserStats.GetStat(statisticsName, out float value) ? value : 0.0f;
            set
            {
                if (SteamUserStats.SetStat(statisticsName, value))
                    SteamUserStats.StoreStats();
            }
        }

        /// <summary>
        /// Progress limits are looked up with the statistic name as the achievement name. The out
        /// order is minimum then maximum, so Max keeps the second value and Min the first, and both
        /// read 0 on failure.
        /// </summary>
        public int MaxIntProgress => SteamUserStats.GetAchievementProgressLimits(statisticsName, out int _, out int value) ? value : 0;
        public int MinIntProgress => SteamUserStats.GetAchievementProgressLimits(statisticsName, out int value, out int _) ? value : 0;
        public float MaxFloatProgress => SteamUserStats.GetAchievementProgressLimits(statisticsName, out float _, out float value) ? value : 0.0f;
        public float MinFloatProgress => SteamUserStats.GetAchievementProgressLimits(statisticsName, out float value, out float _) ? value : 0.0f;

        #endregion

        #endregion

        #region Constructors.

        private string statisticsName;

        public SteamStatisticsElement(string statisticsName
            )
        {
            this.statisticsName = statisticsName;
        }

        #endregion
    }
}
