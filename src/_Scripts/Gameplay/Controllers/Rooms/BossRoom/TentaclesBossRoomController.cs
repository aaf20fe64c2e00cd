/*
 * Starting the bosses also sinks the hallway and begins a timed reveal. After 1.5 s the tentacles
 * appear one by one, 0.1 s apart, and after another 1.5 s the boss's spawn is ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TentaclesBossRoomController : BossRoomController {
    [SerializeField] List<GameObject> tentacles;
    [SerializeField] SinkingIslands hallway;

    protected override void InitBosses() {
        base.InitBosses();
        hallway.Sink();

        StartCoroutine(ShowTentacles());
    }

    IEnumerator ShowTentacles() {
        yield return new WaitForSeconds(1.5f);

        foreach (var t in tentacles) {
            t.SetActive(true);
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(1.5f);

        bosses[0].EndSpawn();
    }
}
