/*
 * Declares the mod framework's contracts. These are channels that mods come from, each identified
 * by a byte ChannelId and readied with Init; loaders that list, refresh and reload mods; and mods
 * with their location and asset holder. An upload reports its outcome through either a success
 * callback or a callback that takes the error reason.
 */
using System.Collections.Generic;

namespace ModFrameworkNs
{
    /// <summary>
    /// A place mods come from, such as a workshop.
    /// </summary>
    public interface IChannel
    {
        bool IsValid { get; }
        byte ChannelId { get; }
        void Init();
    }

    public interface IModLoader
    {
        IReadOnlyCollection<IMod> Mods { get; }
        void RefreshMods();
        void ReloadMod(IMod mod);
    }

    public interface IChannelModLoader : IModLoader
    {
        void OpenModUrl(ModChannelId modChannelId);
        void OpenWorkshopUrl();
    }

    public interface IMod
    {
        ModLocation Location { get; }
        IModAssetHolder AssetHolder { get; }
    }

    public interface IModAssetHolder
    {
        IMod Mod { get; }
    }
}

namespace ModFrameworkNs.Publish
{
    public interface ICanUploadChannel
    {
        void UpdateModData(LocalMod mod, string message, System.Action succeed, System.Action<ModUpdateErrorReason> reason);
    }
}
