/*
 * Sinks an island by swallowDistance for a set time and then raises it back. Swallow restarts the
 * SwallowIsland coroutine, which plays the tentacle animations and sets targetPos and the moving
 * flag. FixedUpdate does the actual movement. When the island settles back at the origin,
 * swallowed and swallowCoroutine are cleared, so IsSwallowed reports true from the call until the
 * island is back at rest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IslandSwallow : MonoBehaviour
{
    private bool swallowed;
    private bool moving;
    private Vector3 targetPos;
    private Coroutine swallowCoroutine;

    [SerializeField]
    private bool centerIsland;

    [SerializeField]
    private List<Animator> centerTentacles;
    [SerializeField]
    private List<Animator> swallowTentacles;
    [SerializeField]
    private float swallowSpeed;
    [SerializeField]
    private float swallowDistance;
    [SerializeField]
    private AudioEntity audioEntity;


    private void FixedUpdate()
    {
        if (moving)
        {
            // Each step covers a fixed fraction of the remaining gap. For example, swallowSpeed 5
            // with a 0.02 second step covers 10 percent, so the island only approaches the target
            // and is snapped to it once within 0.01 on y.
            transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, swallowSpeed * Time.deltaTime);
            if (Mathf.Abs(targetPos.y - transform.localPosition.y) <= 0.01f)
            {
                moving = false;
                transform.localPosition = targetPos;
                // Only the return leg clears the state; reaching the sunken position keeps
                // swallowed true.
                if (targetPos == Vector3.zero)
                {
                    swallowed = false;
                    swallowCoroutine = null;
                }
            }
        }
    }

    public void Swallow(float timeSpawn, float duration, float timeHide)
    {
        if (swallowCoroutine != null)
        {
            StopCoroutine(swallowCoroutine);
        }

        swallowCoroutine = StartCoroutine(SwallowIsland(timeSpawn, duration, timeHide));
    }

    private IEnumerator SwallowIsland(float timeSpawn, float duration, float timeHide)
    {
        // The tentacle intro plays only when not yet swallowed, so a restart while swallowed skips
        // straight to sinking.
        if (!swallowed)
        {
            foreach (Animator tentacle in swallowTentacles)
            {
                tentacle.gameObject.SetActive(true);
                tentacle.Play("Swallow");
            }

            yield return new WaitForSeconds(timeSpawn);
            foreach (Animator tentacle in swallowTentacles)
            {
                tentacle.gameObject.SetActive(false);
            }

            if (centerIsland)
            {
                foreach (Animator tentacle in centerTentacles)
                {
                    tentacle.gameObject.SetActive(true);
                    tentacle.Play("Appear");
                }
            }
        }

        swallowed = true;
        moving = true;
        targetPos = new Vector3(0, -swallowDistance, 0);
        audioEntity.Play("islandSwallow");

        yield return new WaitForSeconds(duration);
        audioEntity.Play("islandAppear");
        if (centerIsland)
        {
            foreach (Animator tentacle in centerTentacles)
            {
                tentacle.Play("Hide");
            }

            yield return new WaitForSeconds(timeHide);
            foreach (Animator tentacle in centerTentacles)
            {
                tentacle.gameObject.SetActive(false);
            }
        }

        moving = true;
        targetPos = Vector3.zero;

    }

    public void ForceIslandRecover()
    {
        if (swallowCoroutine != null)
        {
            StartCoroutine(RecoverIsland());
        }
    }

    private IEnumerator RecoverIsland()
    {
        // Waits until the intro is done and swallowed is set. It then restarts with zero times,
        // which skips the intro and sends the island back almost at once.
        while (!swallowed)
        {
            yield return null;
        }
        Swallow(0, 0, 0);
    }

    public bool IsSwallowed()
    {
        return swallowCoroutine != null;
    }
}
