/*
 * Sets the object's visibility once, at Start, from the remote config flags isHalloween and
 * isChristmas. A Show prop stays active only during its season, and a Hide prop only outside it. A
 * season of Any matches when either flag is set. The flags are not checked again after Start.
 */
using Unity.RemoteConfig;
using UnityEngine;

namespace RemoteConfig.HolidaySeason {
    public class HolidayProp : MonoBehaviour {
        enum Interaction {
            Show,
            Hide,
        }

        [SerializeField] private HolidaySeason holidaySeason;
        [SerializeField] private Interaction interaction;

        void Start () {
            TryToShow();
        }

        private void TryToShow () {
            // This first call is overridden by the Show or Hide branch that follows. Each branch
            // reads the config flags again.
            gameObject.SetActive(CheckHolidaySeason());
            if (interaction == Interaction.Show) {
                gameObject.SetActive(CheckHolidaySeason());
            }
            if (interaction == Interaction.Hide) {
                gameObject.SetActive(!CheckHolidaySeason());
            }
        }

        private bool CheckHolidaySeason () {
            // The flags are read from whatever app config ConfigManager holds when this runs.
            bool isHalloween = ConfigManager.appConfig.GetBool("isHalloween");
            bool isChristmas = ConfigManager.appConfig.GetBool("isChristmas");
            if (holidaySeason == HolidaySeason.Any && (isHalloween || isChristmas)) {
                return true;
            } else if (holidaySeason == HolidaySeason.Halloween && isHalloween) {
                return true;
            } else if (holidaySeason == HolidaySeason.Christmas && isChristmas) {
                return true;
            }
            return false;
        }
    }
}
