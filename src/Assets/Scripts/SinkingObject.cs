/*
 * Moves this object in a loop between a filled height, its starting local y, and
 * drainedPositionHeigh. OnEnable picks the first phase: it drains when forceUp is set or on a coin
 * flip, otherwise it snaps to the drained height and fills. Drain and Fill each set targetPos,
 * play a sound if an AudioEntity is present, wait idleDuration and then start the other.
 * FixedUpdate eases toward targetPos and goes idle within 0.01 of it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SinkingObject : MonoBehaviour
{
    [SerializeField] private float fillSpeed=1;
    [SerializeField] private bool forceUp;
    [SerializeField] private float idleDuration = 5;
    [SerializeField] private float drainedPositionHeigh = -1.5f;

    private float filledPositionHeigh;
    
    private Vector3 targetPos;
    private Vector3 origin;

    bool idle=true;

    AudioEntity audioEntity;

    private void Awake()
    {
        origin = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
        filledPositionHeigh = transform.localPosition.y;

        if (TryGetComponent(out AudioEntity entity))
        {
            audioEntity = entity;
            audioEntity.InitializeEntityAudioPackage();
        }
    }

    void OnEnable()
    {
        // The integer Random.Range(0, 2) returns 0 or 1, so without forceUp each branch has an
        // even chance.
        bool random = forceUp ? true:Random.Range(0, 2) == 0;

        if (random)
        {
            StartCoroutine(Drain());
        }
        else
        {
            transform.localPosition = new Vector3(origin.x,drainedPositionHeigh,origin.z);
            StartCoroutine(Fill());
        }
    }

    IEnumerator Drain()
    {
        idle = false;
        if(audioEntity!=null) audioEntity.Play("sinkRock");
        targetPos = new Vector3(origin.x, drainedPositionHeigh, origin.z);
        // The wait counts from the start of the move, so travel time is part of idleDuration.
        yield return new WaitForSeconds(idleDuration);
        StartCoroutine(Fill());
    }

    IEnumerator Fill()
    {
        idle = false;
        if (audioEntity != null) audioEntity.Play("emergeRock");
        targetPos = new Vector3(origin.x, filledPositionHeigh, origin.z);
        yield return new WaitForSeconds(idleDuration);
        StartCoroutine(Drain());
    }

    private void OnDisable()
    {
        // Stopping the coroutines ends the Drain/Fill loop; the next OnEnable starts a new one.
        StopAllCoroutines();

        idle = true;
        transform.localPosition = Vector3.zero;
    }

    void FixedUpdate()
    {
        if (!idle)
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, fillSpeed * Time.deltaTime);

            if (Mathf.Abs(targetPos.y - transform.localPosition.y) <= 0.01f)
            {
                idle = true;
            }
        }
    }
}
