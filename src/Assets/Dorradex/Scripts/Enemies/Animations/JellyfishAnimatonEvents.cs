/*
 * Holds only a serialized Jellyfish reference and defines no event methods.
 */
using UnityEngine;

public class JellyfishAnimatonEvents : MonoBehaviour {
	[SerializeField] private Jellyfish owner;
}
