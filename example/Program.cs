// The start: plays Unity's part and no more. It sets up the Steam stand-in, creates the channel, runs
// its InitAsync to the end as Unity runs a coroutine, then loads the workshop's subscribed mods.
using System;
using System.Collections;

using ProjectSchoolNs.ChannelNs.SteamNs;
using ProjectSchoolNs.ChannelNs.SteamNs.ModNs;

using Steamworks;

SteamWorld.Current = new SteamWorld { Running = true, SteamId = 76561197960287930 };

SteamChannel channel = new SteamChannel();
IEnumerator init = channel.InitAsync();
while (init.MoveNext())
    SteamAPI.RunCallbacks();

SteamWorkshopChannel workshop = new SteamWorkshopChannel();
workshop.Init();
workshop.RefreshMods();

Console.WriteLine($"Channel: {channel.Description?.Name}, IsSetup: {channel.IsSetup}, PlayerId: {channel.PlayerId}");
Console.WriteLine($"Workshop valid: {workshop.IsValid}, mods loaded: {workshop.Mods.Count}");
