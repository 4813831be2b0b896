// A stand-in for Valve's Steamworks (Steamworks.NET's SteamUserStats), written for this project;
// not Valve's code. Achievements are kept in memory; nothing is achieved at start.

using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly HashSet<string> s_Achieved = new HashSet<string>();

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = pchName != null && s_Achieved.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (pchName != null)
            {
                s_Achieved.Add(pchName);
            }
            return true;
        }

        public static bool StoreStats()
        {
            return true;
        }

        // Stand-in only: forgets every achievement (Host.Reset calls it).
        internal static void Reset()
        {
            s_Achieved.Clear();
        }
    }
}
