/*
 * Steam implementation of the framework channel, holding the per-feature function objects and the
 * player id. InitAsync must run first. It starts Steam through SteamManager and, only on success,
 * sets IsSetup, creates the description, cloud archive, statistics, achievement and DLC objects,
 * requests current stats and records the user's Steam id. Until then every feature property
 * returns null. The gamepad text input methods share one Steam dismissal listener field, so at
 * most one pending result callback exists at a time.
 */
using System;

using FrameworkNs.ChannelNs;
using FrameworkNs.ChannelNs.AchievementNs;
using FrameworkNs.ChannelNs.CloudArchiveNs;
using FrameworkNs.ChannelNs.DLCNs;
using FrameworkNs.ChannelNs.StatisticsNs;

using ProjectSchoolNs.ChannelNs.SteamNs.DLCNs;

using Steamworks;

using UnityEngine;

namespace ProjectSchoolNs.ChannelNs.SteamNs
{
    public sealed class SteamChannel : Channel
    {
        #region Constructors.

        private ChannelDescription channelDescription;
        private SteamCloudArchive steamCloudArchive;
        private SteamStatistics steamStatistics;
        private SteamAchievement steamAchievement;
        private SteamDLC steamDlc;

        private CSteamID steamID;
        private string playerId;

        #endregion

        #region IChannel Members

        #region Properties.

        public override IChannelDescription Description
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => channelDescription;
        }
        public override ICloudArchiveChannelFunction CloudArchive
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => steamCloudArchive;
        }
        public override IStatisticsChannelFunction Statistics
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => steamStatistics;
        }
        public override IAchievementChannelFunction Achievement
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => steamAchievement;
        }
        public override IDLCChannelFunction DLC
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => steamDlc;
        }

        #endregion

        #region Methods.

        /// <summary>
        /// Has no yield return, so the whole body runs on the coroutine's first step.
        /// </summary>
        public override System.Collections.IEnumerator InitAsync()
        {
            // Cleared first so a failed init leaves the channel marked not set up.
            IsSetup = false;

            // On failure the coroutine ends before any feature object or player id is assigned.
            if (!TryInitSteamManager())
                yield break;

            IsSetup = true;

            channelDescription = new ChannelDescription("Steam");
            steamCloudArchive = new SteamCloudArchive();
            steamStatistics = new SteamStatistics();
            steamAchievement = new SteamAchievement();
            steamDlc = new SteamDLC();

            // 初始化时可能统计数据和成就还没有收到，所以需要用户手动再次请求下
            steamStatistics.RequestCurrentStats();
            steamAchievement.RequestCurrentStats();

            steamID = SteamUser.GetSteamID();
            // PlayerId is the string form of this Steam id and stays null until this line runs.
            playerId = steamID.ToString();
        }

        #endregion

        #endregion

        #region Channel Members

        #region Properties.

        public override string PlayerId => playerId;

        #endregion

        #endregion

        #region Other Members

        private bool TryInitSteamManager()
        {
            bool value = false;
            try
            {
                // Any exception from startup is logged and treated as failure, so InitAsync does
                // not throw here.
                if (SteamManager.TryInitSteamManager())
                    value = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return value;
        }

        #endregion

        Steamworks.Callback<GamepadTextInputDismissed_t> steamCallback;

        public override void ShowGamepadTextInput(string text, bool password, bool singleLine, string title, uint maxLength, Action<string> callback)
        {
            if (!IsSetup)
                return;

            // Outside Big Picture mode and Steam Deck nothing is shown and the callback is never
            // called.
            if (!SteamUtils.IsSteamInBigPictureMode() && !SteamUtils.IsSteamRunningOnSteamDeck())
                return;

            if (callback != null)
            {
                // Drops any earlier listener first so an older caller's callback cannot fire for
                // this input.
                steamCallback?.Unregister();
                steamCallback = Callback<GamepadTextInputDismissed_t>.Create(item =>
                {
                    // The listener removes itself on the first dismissal, making it one-shot.
                    steamCallback?.Unregister();
                    steamCallback = null;

                    // Cancelled input, or a failed text read using the submitted length from the
                    // event, calls nothing.
                    if (item.m_bSubmitted && SteamUtils.GetEnteredGamepadTextInput(out var enteredText, item.m_unSubmittedText))
                        callback(enteredText);
                });
            }

            SteamUtils.ShowGamepadTextInput(
                password ? EGamepadTextInputMode.k_EGamepadTextInputModePassword : EGamepadTextInputMode.k_EGamepadTextInputModeNormal,
                singleLine ? EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine : EGamepadTextInputLineMode.k_EGamepadTextInputLineModeMultipleLines,
                title,
                maxLength,
                text);
        }
        public override void HideGamepadTextInput()
        {
            base.HideGamepadTextInput();

            // Dropping the listener means a later dismissal will not invoke the callback.
            steamCallback?.Unregister();
            steamCallback = null;
        }
    }
}
