/*
 * Points pooled indicator objects, parented under the active player, toward enemies that are
 * beyond a detection distance while waves run. Start builds a pool of maxFeedbacks inactive copies
 * of the prefab and subscribes to wave events. The first wave starts a polling coroutine that,
 * every timeToUpdate seconds, hides all indicators and re-shows one per far enemy. When waves
 * finish, the coroutine stops and everything is hidden.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class EnemyPositionFeedback : MonoBehaviour
{
    EventManager eventManager;

    List<GameObject> feedbacks;
    /// <summary>
    /// DeactivateFeedbacks loops to this count, so the pool must hold at least this many objects.
    /// </summary>
    int maxFeedbacks = 10;
    /// <summary>
    /// Reset to timeToDetect whenever any enemy is closer than distToDetect, and lowered by
    /// timeToUpdate after each poll. While it is at or above zero and more than maxEnemiesToDetect
    /// enemies are active, every indicator stays hidden.
    /// </summary>
    float enemySeenTimer;

    [SerializeField] GameObject prefab;
    [SerializeField] float timeToDetect;
    [SerializeField] float distToDetect;
    [SerializeField] int maxEnemiesToDetect;
    [SerializeField] float timeToUpdate;

    //Lifecycle

    void Start()
    {
        feedbacks = new List<GameObject>();
        eventManager = AppController.Instance.GetEventManager();

        for (int i = 0; i < maxFeedbacks; i++)
        {
            var tempFeedback = Instantiate(prefab, gameObject.transform);
            tempFeedback.SetActive(false);
            feedbacks.Add(tempFeedback);
        }

        eventManager.Subscribe<OnWaveStarted>(OnWaveStarted);
        eventManager.Subscribe<OnWavesFinished>(OnWavesFinished);
        transform.SetParent(RunManager.Instance.GetActivePlayer().transform);
    }

    void OnDestroy()
    {
        eventManager.Unsubscribe<OnWaveStarted>(OnWaveStarted);
        eventManager.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }

    // Events

    private void OnWaveStarted(OnWaveStarted eventData)
    {
        // Only wave 0 starts the loop, since starting it on every wave would run several loops at
        // once.
        if (eventData.CurrentWave > 0)
        {
            return;
        }
        StartCoroutine(UpdateFeedbacks());
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        StopAllCoroutines();
        DeactivateFeedbacks();
    }

    // Coroutines

    IEnumerator<WaitForSeconds> UpdateFeedbacks()
    {
        while (true)
        {
            yield return new WaitForSeconds(timeToUpdate);
            var playerObj = RunManager.Instance.GetActivePlayer();
            var activeEnemies = WorldManager.Instance.GetWaveManager().GetActiveEnemies();
            DeactivateFeedbacks();

            // Indicator i belongs to enemy i, so enemies at an index past the pool size never get
            // an indicator.
            for (int i = 0; i < activeEnemies.Count; i++)
            {
                var dist = (activeEnemies[i].GetPosition() - playerObj.GetPosition()).magnitude;
                if (dist < distToDetect)
                {
                    enemySeenTimer = timeToDetect;
                }

                if (activeEnemies.Count > maxEnemiesToDetect && enemySeenTimer >= 0)
                {
                    continue;
                }
                if (dist >= distToDetect && i < feedbacks.Count)
                {
                    feedbacks[i].SetActive(true);
                    feedbacks[i].transform.LookAt(activeEnemies[i].GetPosition());
                }
            }
            // Example: with timeToDetect 3 and timeToUpdate 1, the timer ends the poll that saw a
            // near enemy at 2. It then reads 2, 1 and 0 on the next three polls, so suppression
            // lasts until the fourth poll after that.
            enemySeenTimer -= timeToUpdate;
        }
    }

    void DeactivateFeedbacks()
    {
        for (int i = 0; i < maxFeedbacks; i++)
        {
            feedbacks[i].SetActive(false);
        }
    }
}
