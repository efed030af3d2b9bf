using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ModFrameworkNs
{
    /// <summary>
    /// A mod read from a folder that holds its metadata file.
    /// </summary>
    public abstract class ModBase<TMetadata> : IMod where TMetadata : ModBasicMetadata
    {
        public const string MetadataFileName = "mod.json";
        public const string IconFileName = "icon.png";

        protected TMetadata metadata;

        public ModBasicMetadata GenericMetadata => metadata;
        public string Folder { get; private set; }
        public string IconPath => Path.Combine(Folder, IconFileName);
        public abstract ModLocation Location { get; }
        public abstract IModAssetHolder AssetHolder { get; }

        /// <summary>
        /// Throws where the folder holds no metadata file or the file is broken.
        /// </summary>
        public virtual void Load(string folder)
        {
            metadata = JsonSerializer.Deserialize<TMetadata>(File.ReadAllText(Path.Combine(folder, MetadataFileName)));
            Folder = folder;
        }
        public void Reload()
        {
            Load(Folder);
        }
        public void GetTags(List<string> tags)
        {
            if (metadata.Tags != null)
                tags.AddRange(metadata.Tags);
        }
    }

    /// <summary>
    /// A mod in a folder of the player's own, which channel 0 stands for.
    /// </summary>
    public class LocalMod : ModBase<ModBasicMetadata>
    {
        private IModAssetHolder modAssetHolder;

        public override ModLocation Location => ModLocation.Create(0, metadata.UID);
        public override IModAssetHolder AssetHolder => modAssetHolder ??= new ModAssetHolder(this);

        public void Save()
        {
            File.WriteAllText(Path.Combine(Folder, MetadataFileName), JsonSerializer.Serialize(metadata));
        }
    }

    public class ModAssetHolder : IModAssetHolder
    {
        public IMod Mod { get; }

        public ModAssetHolder(IMod mod)
        {
            Mod = mod;
        }
    }

    /// <summary>
    /// Where a mod comes from: the channel that holds it and its UID there.
    /// </summary>
    public class ModLocation
    {
        public byte ChannelId { get; }
        public string UID { get; }

        private ModLocation(byte channelId, string uid)
        {
            ChannelId = channelId;
            UID = uid;
        }

        public static ModLocation Create(byte channelId, string uid)
        {
            return new ModLocation(channelId, uid);
        }
    }
}
