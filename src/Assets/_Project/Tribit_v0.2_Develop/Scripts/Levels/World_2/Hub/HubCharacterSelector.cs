/*
 * A hub spot for one character: Init shows the locked visual when the progression manager reports
 * the character as not unlocked, and the getters and unlock effect serve the hub's selection flow.
 */
using Dorradex.Managers;
using UnityEngine;

public class HubCharacterSelector : MonoBehaviour
{
    [SerializeField] private CharacterType character;
    [SerializeField] private Transform waypoint;
    [SerializeField] private GameObject lockedRoot;
    [SerializeField] private ParticleSystem unlockEffect;

    public void Init()
    {
        // The locked root is active exactly when the character is still locked.
        lockedRoot.SetActive(!AppController.Instance.GetProgressionManager().IsCharacterUnlocked(character));
    }

    public CharacterType GetCharacter()
    {
        return character;
    }

    public Transform GetWaypoint()
    {
        return waypoint;
    }

    public void PlayUnlockEffect()
    {
        unlockEffect.Play();
    }
}
