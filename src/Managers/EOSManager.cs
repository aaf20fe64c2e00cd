using UnityEngine;

namespace Dorradex.Managers {

    public class EOSManager : MonoBehaviour {

        public void Init () {
            // The Epic Online Services SDK is not part of this build, so no Epic platform is running.
            Debug.Log("Epic Online Services are not available.");
        }
    }
}
