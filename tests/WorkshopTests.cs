/*
 * Tests the Steam workshop channel on publishing local mods, loading subscribed items and opening
 * pages, against a SteamWorld whose items the tests inspect. Mods are written as folders under a
 * per-test temporary directory and read through LocalMod.Load. Each publish calls UpdateModData
 * and then pumps callbacks, counting successes and collecting error reasons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ModFrameworkNs;

using ProjectSchoolNs.ChannelNs.SteamNs.ModNs;

using Steamworks;

using Xunit;

namespace Tests
{
    public class WorkshopTests : IDisposable
    {
        /// <summary>
        /// The full metadata has two tags, visibility 2, and a title and description in two
        /// languages. The publish test expects visibility 2 to come out private.
        /// </summary>
        private const string FullMod = """
            {"UID":"map-pack","Tags":["Map","Hard"],"ModVisibilityType":2,
             "Desc":{"Names":{"ChineseSimplified":"地图包","English":"Map pack"},"Descs":{"ChineseSimplified":"十张地图","English":"Ten maps"}}}
            """;

        /// <summary>
        /// Each test gets its own temporary folder, deleted with its contents in Dispose, which
        /// xUnit calls after each test.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory().FullName;
        private readonly SteamWorld world = new SteamWorld { Running = true };
        private readonly SteamWorkshopChannel workshop = new SteamWorkshopChannel();
        private readonly List<ModUpdateErrorReason> reasons = new List<ModUpdateErrorReason>();
        private int succeeded;

        public WorkshopTests()
        {
            // Steam.Start makes this world current and clears the earlier initialization before
            // Init runs.
            Steam.Start(world);
            workshop.Init();
        }

        public void Dispose() => Directory.Delete(root, true);

        private string WriteMod(string name, string metadata)
        {
            string folder = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            if (metadata != null)
                File.WriteAllText(Path.Combine(folder, LocalMod.MetadataFileName), metadata);
            return folder;
        }

        private LocalMod LoadMod(string folder)
        {
            var mod = new LocalMod();
            mod.Load(folder);
            return mod;
        }

        private void Publish(LocalMod mod)
        {
            // A success adds to succeeded and each failure adds its reason. Both are checked only
            // after the callbacks below have run.
            workshop.UpdateModData(mod, "v1", () => succeeded++, reasons.Add);
            SteamAPI.RunCallbacks();
        }

        #region Publish.

        [Fact]
        public void PublishCreatesItemSavesItsIdAndUploadsEverything()
        {
            string folder = WriteMod("full", FullMod);
            // A one-byte icon file is enough for its path to become the item's preview.
            File.WriteAllBytes(Path.Combine(folder, LocalMod.IconFileName), new byte[] { 1 });

            Publish(LoadMod(folder));

            Assert.Empty(reasons);
            Assert.Equal(1, succeeded);
            var (id, item) = Assert.Single(world.Items);
            // Reloading the folder shows the new item's id saved in the metadata file under
            // channel 2.
            Assert.Equal(new[] { new ModChannelId(2, id.ToString()) }, LoadMod(folder).GenericMetadata.ChannelIds);
            Assert.Equal(new[] { "Map", "Hard" }, item.Tags);
            Assert.Equal(ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate, item.Visibility);
            Assert.Equal(Path.Combine(folder, LocalMod.IconFileName), item.Preview);
            Assert.Equal(folder, item.Content);
            Assert.Equal("地图包", item.Titles["ChineseSimplified"]);
            Assert.Equal("Ten maps", item.Descriptions["English"]);
            // The change notes come in order: basic info, content, then one per language in the
            // order listed. Each is tagged with the version passed to UpdateModData.
            Assert.Equal(new[] { "[BasicInfo]v1", "[Content]v1", "[ChineseSimplified-Info]v1", "[English-Info]v1" }, item.ChangeNotes);
        }

        [Fact]
        public void SecondPublishReusesTheSavedId()
        {
            string folder = WriteMod("full", FullMod);
            Publish(LoadMod(folder));

            Publish(LoadMod(folder));

            Assert.Equal(2, succeeded);
            // There is still one item, now with 8 notes: the second publish adds its 4 to the
            // first 4, so the saved id was reused.
            Assert.Equal(8, Assert.Single(world.Items).Value.ChangeNotes.Count);
        }

        [Fact]
        public void BareModSkipsTagsPreviewAndLanguages()
        {
            Publish(LoadMod(WriteMod("bare", """{"UID":"bare"}""")));

            Assert.Equal(1, succeeded);
            var item = Assert.Single(world.Items).Value;
            // Without tags, icon or languages, tags and preview stay null and only the two fixed
            // notes are written.
            Assert.Null(item.Tags);
            Assert.Null(item.Preview);
            Assert.Equal(new[] { "[BasicInfo]v1", "[Content]v1" }, item.ChangeNotes);
        }

        [Fact]
        public void ItemGoneFromSteamReportsFileNotFoundAndDropsTheId()
        {
            LocalMod mod = LoadMod(WriteMod("full", FullMod));
            Publish(mod);
            // Emptying the world leaves the saved id pointing at nothing. The second publish then
            // fails with FileNotFound and drops the id from the mod in memory.
            world.Items.Clear();

            Publish(mod);

            Assert.Equal(1, succeeded);
            Assert.Equal(ModUpdateErrorReason.Type.FileNotFound, Assert.Single(reasons).ErrorType);
            Assert.Empty(mod.GenericMetadata.ChannelIds);
        }

        [Fact]
        public void StoredIdThatIsNoNumberIsReported()
        {
            // A stored id of abc can't be read as a number, so publishing reports it in brackets
            // and creates no item.
            Publish(LoadMod(WriteMod("bad", """{"UID":"bad","ChannelIds":[{"ChannelId":2,"UID":"abc"}]}""")));

            Assert.Equal(0, succeeded);
            Assert.Contains("[abc]", Assert.Single(reasons).Message);
            Assert.Empty(world.Items);
        }

        #endregion

        #region Mods.

        [Fact]
        public void RefreshLoadsOnlyInstalledItemsWithValidMetadata()
        {
            // Only 1001 qualifies: 1002 has no folder, 1003 has unreadable JSON, 1004 has no
            // metadata file and 1005 isn't subscribed.
            world.Items[1001] = new SteamWorld.WorkshopItem { Subscribed = true, Folder = WriteMod("a", """{"UID":"a"}""") };
            world.Items[1002] = new SteamWorld.WorkshopItem { Subscribed = true };
            world.Items[1003] = new SteamWorld.WorkshopItem { Subscribed = true, Folder = WriteMod("broken", "{broken") };
            world.Items[1004] = new SteamWorld.WorkshopItem { Subscribed = true, Folder = WriteMod("empty", null) };
            world.Items[1005] = new SteamWorld.WorkshopItem { Folder = WriteMod("other", """{"UID":"other"}""") };

            workshop.RefreshMods();
            // Refreshing twice still leaves one mod, and its asset holder points back at that same
            // mod.
            workshop.RefreshMods();

            var mod = Assert.Single(workshop.Mods);
            Assert.Equal((2, "a"), (mod.Location.ChannelId, mod.Location.UID));
            Assert.Same(mod, mod.AssetHolder.Mod);
        }

        [Fact]
        public void ReloadRereadsALocalModFromItsFolder()
        {
            string folder = WriteMod("local", """{"UID":"old"}""");
            LocalMod mod = LoadMod(folder);
            File.WriteAllText(Path.Combine(folder, LocalMod.MetadataFileName), """{"UID":"new"}""");

            // Reloading rereads the folder into the same LocalMod object, so its UID becomes new.
            workshop.ReloadMod(mod);

            Assert.Equal("new", mod.GenericMetadata.UID);
        }

        #endregion

        #region Pages.

        [Fact]
        public void PagesOpenInTheOverlay()
        {
            // Both pages open in the overlay: an item page ends with its id as the query value,
            // and the workshop page ends with /workshop/.
            workshop.OpenModUrl(new ModChannelId(2, "1001"));
            Assert.EndsWith("?id=1001", world.OverlayUrl);

            workshop.OpenWorkshopUrl();
            Assert.EndsWith("/workshop/", world.OverlayUrl);
        }

        #endregion
    }
}
