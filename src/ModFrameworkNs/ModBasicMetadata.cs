using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

using Steamworks;

namespace ModFrameworkNs
{
    /// <summary>
    /// What a mod's metadata file holds.
    /// </summary>
    public class ModBasicMetadata
    {
        public string UID { get; set; }
        public ModChannelId[] ChannelIds { get; set; }
        public ModDesc Desc { get; set; } = new();
        public ERemoteStoragePublishedFileVisibility ModVisibilityType { get; set; }
        public string[] Tags { get; set; }

        public void RemoveChannelId(byte channelId)
        {
            ChannelIds = ChannelIds?.Where(t => t.ChannelId != channelId).ToArray();
        }
    }

    /// <summary>
    /// A mod's name and description in each language.
    /// </summary>
    public class ModDesc
    {
        public Dictionary<ModLanguageType, string> Names { get; set; } = new();
        public Dictionary<ModLanguageType, string> Descs { get; set; } = new();

        public string GetName(ModLanguageType language) => Names.GetValueOrDefault(language);
        public string GetDesc(ModLanguageType language) => Descs.GetValueOrDefault(language);
    }

    /// <summary>
    /// A mod's UID in one channel; default is no id.
    /// </summary>
    public readonly struct ModChannelId
    {
        public byte ChannelId { get; }
        public string UID { get; }
        [JsonIgnore]
        public bool IsValid => !string.IsNullOrEmpty(UID);

        [JsonConstructor]
        public ModChannelId(byte channelId, string uid)
        {
            ChannelId = channelId;
            UID = uid;
        }
    }

    /// <summary>
    /// The languages of a mod's text; each name is the language tag submitted to Steam. Threshold
    /// follows the last language and holds no text.
    /// </summary>
    public enum ModLanguageType
    {
        ChineseSimplified,
        ChineseTraditional,
        English,
        Japanese,
        Threshold,
    }

    public class ModUpdateErrorReason
    {
        public enum Type
        {
            Message,
            FileNotFound,
            LockingFailed,
        }

        public Type ErrorType { get; }
        public string Message { get; }

        public ModUpdateErrorReason(string message)
        {
            ErrorType = Type.Message;
            Message = message;
        }
        public ModUpdateErrorReason(Type type)
        {
            ErrorType = type;
            Message = type.ToString();
        }
    }
}
