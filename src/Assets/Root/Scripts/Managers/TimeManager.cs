/*
 * Holds two public float fields for a time scale, starting at 1 and 0.2.
 */
using UnityEngine;


namespace Dorradex.Managers
{
    public class TimeManager : MonoBehaviour
    {
        public float currentTimeScale = 1f;
        public float timeScaleInc = 0.2f;
    }
}
