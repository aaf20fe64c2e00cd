/*
 * Gates Steam achievement unlocks behind one SteamAPI.Init attempt: call Init first, because until
 * it succeeds UnlockAchievement returns without contacting Steam.
 */
using Steamworks;
using UnityEngine;

namespace Dorradex.Managers {

    public class SteamManager : MonoBehaviour {
        private bool initialized;

        public void Init () {
            initialized = SteamAPI.Init();
            if (!initialized) {
                Debug.Log("Steam is not running: achievements are disabled.");
            }
        }

        public bool IsInitialized () {
            return initialized;
        }

        public void UnlockAchievement (string id) {
            if (!initialized) {
                return;
            }
            SteamUserStats.SetAchievement(id);
            // SetAchievement only changes the local stat; StoreStats then uploads it to Steam.
            SteamUserStats.StoreStats();
        }
    }
}
