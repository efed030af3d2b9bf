/*
 * Publishes and loads Steam Workshop mods through the Steamworks UGC API. Uploads start at
 * UpdateModData, which gets this channel's Workshop item id, creating a new item when the mod has
 * none. It then chains asynchronous submissions: basic info, then content, then one submission per
 * language that has text. Each step starts from the previous step's CallResult callback, and a
 * failure at any step goes to reason and stops the chain. Init must set appId before any upload,
 * while RefreshMods separately rebuilds the loaded list from subscribed, installed items wrapped
 * in the nested Mod type.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs.PoolNs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using Steamworks;
using UnityEngine;
using File = System.IO.File;

namespace ProjectSchoolNs.ChannelNs.SteamNs.ModNs
{
    public class SteamWorkshopChannel : IChannel, IChannelModLoader, IModLoader, ICanUploadChannel
    {
        /// <summary>
        /// Cleared and refilled by each RefreshMods call, and exposed read-only through Mods.
        /// </summary>
        private readonly List<Mod> loadedMods = new();

        /// <summary>
        /// Set by Init and used by every CreateItem and StartItemUpdate call, so Init has to run
        /// first.
        /// </summary>
        private AppId_t appId;
        public bool IsValid => SteamManager.Initialized;
        public byte ChannelId => 2;

        public IReadOnlyCollection<IMod> Mods => loadedMods;

        public void Init()
        {
            appId = SteamConst.AppId;
        }

        public void UpdateModData(LocalMod mod, string message, System.Action succeed,
            System.Action<ModUpdateErrorReason> reason)
        {
            // Picks this channel's entry from the stored ids; for example, with entries for
            // channels 1 and 2, the one whose ChannelId equals 2 is returned. With no match or no
            // array, Find yields the default value, and IsValid decides whether it can be used.
            ModChannelId modChannelId = mod.GenericMetadata.ChannelIds != null
                ? System.Array.Find(mod.GenericMetadata.ChannelIds, t => t.ChannelId == ChannelId)
                : default;
            if (modChannelId.IsValid)
            {
                UpdateMod(modChannelId, mod, message, succeed, reason);
                return;
            }

            // No usable id yet, so a Workshop item is created first; its id is recorded in the
            // metadata before the update chain starts.
            CreateModChannelId(mod,
                newModChannelId =>
                {
                    // Metadata may have no id array yet; an empty one lets FindIndex and Append
                    // work.
                    mod.GenericMetadata.ChannelIds ??= System.Array.Empty<ModChannelId>();

                    // A matching entry found here was not valid, so it is overwritten in place
                    // rather than duplicated, keeping one id per channel.
                    int index =
                        System.Array.FindIndex(mod.GenericMetadata.ChannelIds,
                            t => t.ChannelId == newModChannelId.ChannelId);
                    if (index < 0)
                    {
                        mod.GenericMetadata.ChannelIds = mod.GenericMetadata.ChannelIds.Append(newModChannelId)
                            .ToArray();
                    }
                    else
                    {
                        mod.GenericMetadata.ChannelIds[index] = newModChannelId;
                    }

                    // Save runs before any upload step starts, whatever those steps later report.
                    mod.Save();

                    UpdateMod(newModChannelId, mod, message, succeed, reason);
                },
                error => { reason?.Invoke(new ModUpdateErrorReason($"创建渠道唯一标识失败,{error}")); });
        }

        private void UpdateMod(ModChannelId modChannelId, LocalMod mod, string message, System.Action succeed, System.Action<ModUpdateErrorReason> reason)
        {
            // The UID is stored as a string; a non-numeric one ends the chain through reason
            // before any Steam call is made.
            if (!ulong.TryParse(modChannelId.UID, out ulong uid))
            {
                reason?.Invoke(new ModUpdateErrorReason("uid解析失败，[" + modChannelId.UID + "]"));
                return;
            }

            PublishedFileId_t steamUID = new PublishedFileId_t(uid);
            // Each step starts only from the previous step's success callback, so content is never
            // submitted if basic info fails.
            UpdateBasicInfo(steamUID, mod, message,
                () =>
                {
                    UpdateContent(steamUID, mod, message, () => { UpdateLanguage(); }, reason);
                }, reason);

            // Submits at most one language per call. It scans from language up to Threshold, skips
            // languages with neither a name nor a description, submits the first one it finds and
            // stops. The completion callback resumes the scan at the next language. Example: if
            // only ChineseSimplified and one later language carry text, there are two submissions,
            // and the third scan finds nothing and calls succeed.
            void UpdateLanguage(ModLanguageType language = ModLanguageType.ChineseSimplified)
            {
                bool hasLanguageData = false;
                for (ModLanguageType i = language; i <= ModLanguageType.Threshold; i++)
                {
                    if (string.IsNullOrEmpty(mod.GenericMetadata.Desc.GetName(i)) &&
                        string.IsNullOrEmpty(mod.GenericMetadata.Desc.GetDesc(i)))
                    {
                        continue;
                    }

                    hasLanguageData = true;

                    // Each language gets its own update handle and its own submission.
                    UGCUpdateHandle_t updateHandle = SteamUGC.StartItemUpdate(appId, steamUID);
                    // The enum member name is passed directly as the language code.
                    string languageTag = i.ToString();

                    SteamUGC.SetItemUpdateLanguage(updateHandle, languageTag);

                    if (!SteamUGC.SetItemTitle(updateHandle, mod.GenericMetadata.Desc.GetName(i)))
                    {
                        reason?.Invoke(new ModUpdateErrorReason($"更新[{i}]名称失败"));
                        return;
                    }

                    if (!SteamUGC.SetItemDescription(updateHandle, mod.GenericMetadata.Desc.GetDesc(i)))
                    {
                        reason?.Invoke(new ModUpdateErrorReason($"更新[{i}]描述失败"));
                        return;
                    }

                    // The change note is prefixed with the language tag, so each submission can be
                    // told apart.
                    SteamAPICall_t submitUpdateCall = SteamUGC.SubmitItemUpdate(updateHandle,
                        "[" + languageTag + "-Info]" + message);

                    CallResult<SubmitItemUpdateResult_t>.Create(delegate(SubmitItemUpdateResult_t result, bool bIOFailure)
                        {
                            UpdateLanguage(i + 1);
                        })
                        .Set(submitUpdateCall);
                    // Leaves the loop after one submission; the next language is handled from the
                    // callback.
                    break;
                }

                // Returning here leaves success to the callback chain, so succeed runs only from a
                // scan that finds no remaining language.
                if (hasLanguageData)
                {
                    return;
                }

                succeed?.Invoke();
            }
        }

        private void CreateModChannelId(LocalMod mod, System.Action<ModChannelId> succeed,
            System.Action<ModUpdateErrorReason> reason)
        {
            // Creates an empty Workshop item asynchronously; the CallResult reports the outcome
            // later through Steam's callback dispatch.
            SteamAPICall_t call = SteamUGC.CreateItem(appId, EWorkshopFileType.k_EWorkshopFileTypeFirst);
            CallResult<CreateItemResult_t>.Create(delegate(CreateItemResult_t result, bool bIOFailure)
                {
                    if (result.m_eResult == EResult.k_EResultOK)
                    {
                        // The published file id becomes this channel's UID string, the form
                        // UpdateMod parses back with ulong.TryParse.
                        ulong uid = result.m_nPublishedFileId.m_PublishedFileId;
                        succeed?.Invoke(new ModChannelId(ChannelId, uid.ToString()));
                    }
                    else
                    {
                        reason?.Invoke(new ModUpdateErrorReason(result.m_eResult.ToString()));
                    }
                })
                .Set(call);
        }

        public void OpenModUrl(ModChannelId modChannelId)
        {
            SteamFriends.ActivateGameOverlayToWebPage(
                $"https://steamcommunity.com/sharedfiles/filedetails/?id={modChannelId.UID}");
        }

        public void OpenWorkshopUrl()
        {
            SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/app/1937500/workshop/");
        }

        /// <summary>
        /// Sets tags, visibility and the preview image on one handle and submits them together. If
        /// any setter fails, reason is called and nothing is submitted.
        /// </summary>
        private void UpdateBasicInfo(PublishedFileId_t uid, LocalMod mod, string message,
            System.Action succeed,
            System.Action<ModUpdateErrorReason> reason)
        {
            UGCUpdateHandle_t updateHandle = SteamUGC.StartItemUpdate(appId, uid);
            // The tag list is borrowed from a pool and returned when the scope ends, including on
            // the early returns.
            using (CollectionPool.GetCollectionScope(out List<string> tags))
            {
                mod.GetTags(tags);
                // An empty tag list skips SetItemTags instead of failing.
                if (tags.Count > 0 && !SteamUGC.SetItemTags(updateHandle, tags.ToArray()))
                {
                    reason?.Invoke(new ModUpdateErrorReason("设置标签失败，[" + string.Join(',', tags) + "]"));
                    return;
                }

                if (!SteamUGC.SetItemVisibility(updateHandle, mod.GenericMetadata.ModVisibilityType))
                {
                    reason?.Invoke(new ModUpdateErrorReason($"设置可见性失败，[{mod.GenericMetadata.ModVisibilityType}]"));
                    return;
                }

                string iconPath = mod.IconPath;

                // A missing icon file skips the preview instead of failing.
                if (File.Exists(iconPath) && !SteamUGC.SetItemPreview(updateHandle, iconPath))
                {
                    reason?.Invoke(new ModUpdateErrorReason("设置预览图失败，[" + iconPath + "]"));
                    return;
                }

                SteamAPICall_t call =
                    SteamUGC.SubmitItemUpdate(updateHandle, "[BasicInfo]" + message);
                // The callback runs after the pooled scope has ended and captures only mod and the
                // callbacks, not the list.
                CallResult<SubmitItemUpdateResult_t>.Create(delegate(SubmitItemUpdateResult_t result, bool bIOFailure)
                    {
                        if (result.m_eResult == EResult.k_EResultOK)
                        {
                            succeed?.Invoke();
                        }
                        else if (result.m_eResult == EResult.k_EResultFileNotFound ||
                                 result.m_eResult == EResult.k_EResultInvalidParam)
                        {
                            // FileNotFound or InvalidParam is treated as the Workshop item being
                            // gone, so this channel's id is removed from the metadata.
                            mod.GenericMetadata.RemoveChannelId(ChannelId);
                            reason?.Invoke(new ModUpdateErrorReason(ModUpdateErrorReason.Type.FileNotFound));
                        }
                        else if (result.m_eResult == EResult.k_EResultLimitExceeded)
                        {
                            // LimitExceeded is reported as the LockingFailed type rather than as a
                            // text message.
                            reason?.Invoke(new ModUpdateErrorReason(ModUpdateErrorReason.Type.LockingFailed));
                        }
                        else
                        {
                            reason?.Invoke(
                                new ModUpdateErrorReason($"提交基础信息失败:{result.m_eResult}"));
                        }
                    })
                    .Set(call);
            }
        }

        private void UpdateContent(PublishedFileId_t uid, LocalMod mod, string message, System.Action succeed,
            System.Action<ModUpdateErrorReason> reason)
        {
            // Content goes on a separate handle and submission, reached only after basic info
            // succeeded.
            UGCUpdateHandle_t updateHandle = SteamUGC.StartItemUpdate(appId, uid);

            // The whole mod folder is set as the item content.
            if (!SteamUGC.SetItemContent(updateHandle, mod.Folder))
            {
                reason?.Invoke(new ModUpdateErrorReason("更新内容失败"));
                return;
            }


            SteamAPICall_t call =
                SteamUGC.SubmitItemUpdate(updateHandle, "[Content]" + message);
            CallResult<SubmitItemUpdateResult_t>.Create(delegate(SubmitItemUpdateResult_t result, bool bIOFailure)
                {
                    if (result.m_eResult == EResult.k_EResultOK)
                    {
                        succeed?.Invoke();
                    }
                    else if (result.m_eResult == EResult.k_EResultFileNotFound)
                    {
                        // Unlike basic info, only FileNotFound clears the channel id here.
                        mod.GenericMetadata.RemoveChannelId(ChannelId);
                        reason?.Invoke(new ModUpdateErrorReason(ModUpdateErrorReason.Type.FileNotFound));
                    }
                    else
                    {
                        reason?.Invoke(
                            new ModUpdateErrorReason($"提交内容失败:{result.m_eResult}"));
                    }
                })
                .Set(call);
        }

        public void ReloadMod(IMod mod)
        {
            // Only LocalMod instances are reloaded; anything else, including the nested Workshop
            // Mod, is ignored.
            if (mod is not LocalMod localMod)
            {
                return;
            }

            localMod.Reload();
        }

        public void RefreshMods()
        {
            // Cleared first, so a failed count query leaves the list empty rather than stale.
            loadedMods.Clear();
            uint count = 0;
            // Any exception from the subscription count is logged and ends the refresh with no
            // mods loaded.
            try
            {
                count = SteamUGC.GetNumSubscribedItems();
            }
            catch (System.Exception e)
            {
                Debug.LogError("加载steam创意工坊失败, " + e);
                return;
            }

            Debug.Log("订阅了" + count + "个模组");
            // Sized to the count. GetSubscribedItems reports how many ids it wrote, but that
            // number is only logged, and the loop walks the whole array.
            PublishedFileId_t[] fileIds = new PublishedFileId_t[count];

            uint numSubscribedItems = SteamUGC.GetSubscribedItems(fileIds, count);
            Debug.Log("下载了" + numSubscribedItems + "个模组");
            for (int i = 0; i < fileIds.Length; i++)
            {
                PublishedFileId_t fileId = fileIds[i];

                EItemState itemState = (EItemState)SteamUGC.GetItemState(fileId);
                Debug.Log($"{fileId} {itemState}");

                // An item loads only when its state has the Installed flag and install info
                // returns a folder; an item whose state is only Subscribed is skipped. 300 caps
                // the folder path buffer.
                if 
                ((itemState & EItemState.k_EItemStateInstalled) != 0 &&
                 SteamUGC.GetItemInstallInfo(fileId, out _, out string folder, 300, out _))
                {
                    ModChannelId modChannelId = new ModChannelId(ChannelId, fileId.ToString());
                    // A failed load is logged and only that item is left out; the remaining items
                    // still load.
                    try
                    {
                        Mod mod = new Mod(fileId, modChannelId);
                        mod.Load(folder);
                        loadedMods.Add(mod);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Workshop-side mod built from a published file id and a channel id, with location and
        /// asset holder set up when it loads.
        /// </summary>
        private class Mod : ModBase<ModBasicMetadata>
        {
            private readonly PublishedFileId_t steamItemId;
            private readonly ModChannelId modChannelId;
            private IModAssetHolder modAssetHolder;
            private ModLocation modLocation;
            public override ModLocation Location => modLocation;
            public override IModAssetHolder AssetHolder => modAssetHolder;

            public Mod(PublishedFileId_t steamItemId, ModChannelId modChannelId)
            {
                this.steamItemId = steamItemId;
                this.modChannelId = modChannelId;
                // An asset holder exists from construction on, before Load runs.
                modAssetHolder = new ModAssetHolder(this);
            }

            public override void Load(string folder)
            {
                base.Load(folder);
                // The location depends on the metadata UID read by base.Load, so it has to follow
                // that call; before Load, Location is the field's default.
                modLocation = ModLocation.Create(modChannelId.ChannelId, metadata.UID);
                modAssetHolder = new ModAssetHolder(this);
            }
        }
    }
}
