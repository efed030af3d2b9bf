/*
 * Declares the feature interfaces that a Channel's CloudArchive, Statistics, Achievement and DLC
 * members return. Each one inherits IsSupported from IChannelFunction. The statistics and
 * achievement interfaces share RequestCurrentStats, ResetAllStats and StoreStats. Values are read
 * and changed through elements that the TryGet methods hand out.
 */
using System.Collections.Generic;

namespace FrameworkNs.ChannelNs.CloudArchiveNs
{
    /// <summary>
    /// Adds nothing beyond IsSupported.
    /// </summary>
    public interface ICloudArchiveChannelFunction : IChannelFunction
    {
    }
}

namespace FrameworkNs.ChannelNs.StatisticsNs
{
    public interface IStatisticsChannelFunction : IChannelFunction
    {
        bool RequestCurrentStats();
        bool TryGetStatistics(string statisticsName, out IStatisticsElement statisticsElement);
        bool ResetAllStats();
        bool StoreStats();
    }

    public interface IStatisticsElement
    {
        string StatisticsName { get; }
        /// <summary>
        /// IntValue and FloatValue are both settable, so an implementation decides which one
        /// applies to a given statistic.
        /// </summary>
        int IntValue { get; set; }
        float FloatValue { get; set; }
        int MaxIntProgress { get; }
        int MinIntProgress { get; }
        float MaxFloatProgress { get; }
        float MinFloatProgress { get; }
    }
}

namespace FrameworkNs.ChannelNs.AchievementNs
{
    public interface IAchievementChannelFunction : IChannelFunction
    {
        bool RequestCurrentStats();
        bool TryGetAchievement(string achievementName, out IAchievementElement achievementElement);
        bool ClearAchievement(string achievementName);
        bool ResetAllStats();
        bool StoreStats();
    }

    public interface IAchievementElement
    {
        string AchievementName { get; }
        bool IsAchieved { get; set; }
        UnityEngine.Texture Icon { get; }
    }
}

namespace FrameworkNs.ChannelNs.DLCNs
{
    public interface IDLCChannelFunction : IChannelFunction
    {
        /// <summary>
        /// Adds ids to a collection the caller supplies, so a pooled list from CollectionPool can
        /// be passed in and reused.
        /// </summary>
        void GetAllDlc(ICollection<ulong> dlcs, bool checkValid);
        bool IsHaveDlc(ulong id);
    }
}
