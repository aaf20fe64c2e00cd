/*
 * Runs one gamepad rumble at a time: each call sets motor speeds and restarts a coroutine that
 * zeroes them after duration.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dorradex.Managers {
    public class Rumbler : MonoBehaviour {
        private Coroutine stopCoroutine;

        public void RumbleConstant(float low, float high, float duration) {
            Gamepad gamepad = Gamepad.current;
            if (gamepad == null) return;

            // Stopping the old coroutine keeps it from zeroing the motors during this newer
            // rumble.
            if (stopCoroutine != null) StopCoroutine(stopCoroutine);
            gamepad.SetMotorSpeeds(low, high);
            stopCoroutine = StartCoroutine(StopRumble(gamepad, duration));
        }

        private IEnumerator StopRumble(Gamepad gamepad, float duration) {
            yield return new WaitForSecondsRealtime(duration);
            gamepad.SetMotorSpeeds(0f, 0f);
            stopCoroutine = null;
        }
    }
}
