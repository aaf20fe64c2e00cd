/*
 * Holds an inspector reference to the Wavecoil that owns this animator object.
 */
using UnityEngine;

public class WavecoilAnimationEvents : MonoBehaviour
{
    [SerializeField] private Wavecoil owner;
}
