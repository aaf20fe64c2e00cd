/*
 * After bridgeTime seconds, RaiseBridge moves the bridge over one second from where it stood at
 * the call to finalPos. It then turns off the invisible wall.
 */
using System.Collections;
using UnityEngine;
using Dorradex.Managers;

public class WTQuest00RoomController : RoomController {
    [SerializeField] GameObject bridge;
    [SerializeField] Vector3 finalPos;
    [SerializeField] float bridgeTime;

    [SerializeField] GameObject invisibleWall;

    Vector3 startingPos;

    public void RaiseBridge() {
        startingPos = bridge.transform.position;

        StartCoroutine(RaiseBridgeCoroutine());
    }

    IEnumerator RaiseBridgeCoroutine() {
        yield return new WaitForSeconds(bridgeTime);

        float startTime = Time.time;

        // Elapsed seconds serve directly as the Lerp fraction, so the move lasts one second.
        while (Time.time - startTime <= 1) {
            bridge.transform.position = Vector3.Lerp(startingPos, finalPos, Time.time - startTime);
            yield return 1;
        }

        invisibleWall.SetActive(false);
    }
}
