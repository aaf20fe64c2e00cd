/*
 * Alternates a set of spike animators between Hide and Appear, switching after a random interval
 * between changeMinTime and changeMaxTime. Each enable resets the phase from startsHidden and
 * starts the loop, and disabling stops it. The waves-finished event also stops the loop and calls
 * ForceHide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class SpikeBlockTrap : MonoBehaviour
{
    [SerializeField] private float changeMinTime = 4;
    [SerializeField] private float changeMaxTime = 4;

    bool hide;

    [SerializeField] private Animator[] anims;

    [SerializeField] private bool startsHidden;

    // Start is called before the first frame update
    void Start()
    {
        AppController.Instance.GetEventManager().Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    void OnEnable()
    {
        hide = startsHidden;
        StartCoroutine(ExecuteTrap());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }

    void OnWavesFinished(OnWavesFinished eventData)
    {
        StopAllCoroutines();
        ForceHide();
    }

    IEnumerator ExecuteTrap()
    {
        while (true)
        {
            for (int i = 0; i < anims.Length; i++)
            {
                if (anims[i] != null)
                {
                    if (hide)
                    {
                        // Layer -1 and normalized time 0 restart the state from its beginning,
                        // even if it is already playing.
                        anims[i].Play("Hide",-1,0);
                    }
                    else
                    {
                        anims[i].Play("Appear",-1,0);
                    }
                }
            }

            // After this flip, hide names the next phase: once Appear has played, it is true.
            hide = !hide;

            // The float Random.Range includes both ends; with both defaults at 4, the interval is
            // always 4 seconds.
            yield return new WaitForSeconds(Random.Range(changeMinTime, changeMaxTime));
        }
    }

    public void ForceHide()
    {
        // Because hide is flipped after each play, true here means Appear ran last, so Hide is
        // played; if Hide ran last, nothing is played.
        if(hide)
        {
            for (int i = 0; i < anims.Length; i++)
            {
                if (anims[i] != null)
                {
                    anims[i].Play("Hide",-1,0);
                }
            }
        }
    }
}
