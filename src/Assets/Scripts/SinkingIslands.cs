/*
 * Repeatedly lowers a random subset of islands and raises them again. SinkIslands shuffles the
 * list, takes the first maxSinkingIslands islands and sets targetPos. FixedUpdate then eases each
 * chosen island's local y toward that target while moving is true. With repeatSink, the coroutine
 * waits, surfaces the islands, waits again and calls Sink for a new pick. OnDisable or the
 * waves-finished event stops the cycle and sends the current pick back to y = 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class SinkingIslands : MonoBehaviour
{
    [SerializeField] bool sinkOnStart = true;
    [SerializeField] bool repeatSink = true;
    [SerializeField] int maxSinkingIslands = 2;
    [SerializeField] float sinkingSpeed = 1f;
    [SerializeField] float sinkingDepth = -0.8f;
    [SerializeField] float sinkIdleTime = 4f;
    [SerializeField] float surfaceIdleTime = 2f;

    [SerializeField] List<Transform> islands;
    
    private List<Transform> currentSinkingIslands;
    private Vector3 targetPos;
    private bool moving=false;


    // Start is called before the first frame update
    void Start()
    {
        currentSinkingIslands = new List<Transform>();
        AppController.Instance.GetEventManager().Subscribe<OnWavesFinished>(OnWavesFinished);
        // The first sink begins 5 seconds after Start.
        if (sinkOnStart) Invoke("Sink", 5);
    }

    public void Sink()
    {
        StartCoroutine(SinkIslands());
    }

    IEnumerator SinkIslands()
    {
        // Cleared every cycle, so FixedUpdate only moves the islands of the latest pick.
        currentSinkingIslands.Clear();

        islands.Shuffle();
        for(int i=0; i<maxSinkingIslands; i++)
        {
            currentSinkingIslands.Add(islands[i]);
        }

        targetPos = new Vector3(0, sinkingDepth, 0);
        moving = true;

        yield return new WaitForSeconds(sinkIdleTime);

        if (repeatSink)
        {
            targetPos = new Vector3(0, 0, 0);
            moving = true;

            yield return new WaitForSeconds(surfaceIdleTime);
            Sink();
        }
    }

    void FixedUpdate()
    {
        if (moving)
        {
            for (int i = 0; i < currentSinkingIslands.Count; i++)
            {
                // Only y is eased, by sinkingSpeed * deltaTime per step. With speed 1 and a 0.02 s
                // step, each island closes 2% of its remaining gap; x and z are kept.
                currentSinkingIslands[i].transform.localPosition = Vector3.Lerp(currentSinkingIslands[i].transform.localPosition, new Vector3(currentSinkingIslands[i].transform.localPosition.x, targetPos.y, currentSinkingIslands[i].transform.localPosition.z), sinkingSpeed * Time.deltaTime);

                // Movement stops once the last island in the pick is within 0.01 of the target
                // height.
                if (i == currentSinkingIslands.Count - 1)
                {
                    if (Mathf.Abs(targetPos.y - currentSinkingIslands[i].transform.localPosition.y) <= 0.01f)
                    {
                        moving = false;
                    }
                }
            }
        }
    }

    void StopIslands()
    {
        StopAllCoroutines();
        // After this, later waves-finished events are ignored; OnDisable runs the same stop.
        AppController.Instance.GetEventManager().Unsubscribe<OnWavesFinished>(OnWavesFinished);

        targetPos = new Vector3(0, 0, 0);
        moving = true;
    }

    private void OnDisable()
    {
        StopIslands();
    }

    void OnWavesFinished(OnWavesFinished eventData)
    {
        StopIslands();
    }
}
