/*
 * Reports Steam DLC ownership. GetAllDlc walks the app's DLC list by index and collects the
 * installed entries, while IsHaveDlc checks a single id.
 */
using System.Collections.Generic;
using FrameworkNs.ChannelNs.DLCNs;
using Steamworks;
using UnityEngine;

namespace ProjectSchoolNs.ChannelNs.SteamNs.DLCNs
{
    public class SteamDLC : IDLCChannelFunction
    {
        public bool IsSupported => true;

        public void GetAllDlc(ICollection<ulong> dlcs, bool checkValid)
        {
            int count = SteamApps.GetDLCCount();

            Debug.Log($"购买了{count}个DLC");
            for (int i = 0; i < count; i++)
            {
                // An entry is skipped if its lookup fails or it is not installed. The description
                // is capped at 128 characters.
                if (SteamApps.BGetDLCDataByIndex(i, out AppId_t appID, out _, out string desc, 128) &&
                    SteamApps.BIsDlcInstalled(appID))
                {
                    Debug.Log("DLC Installed: " + desc);
                    dlcs.Add(appID.m_AppId);
                }
            }
        }
        
        public bool IsHaveDlc(ulong id)
        {
            // The cast keeps only the low 32 bits of id.
            return SteamApps.BIsDlcInstalled(new AppId_t((uint)id));
        }
    }
}
