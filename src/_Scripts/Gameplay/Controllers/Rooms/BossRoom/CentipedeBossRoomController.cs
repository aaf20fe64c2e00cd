/*
 * Runs a boss fight in which three bosses share one health pool. At first only the first boss is
 * initialised and spawned. When the pool drops below set percentages, the second and third bosses
 * are initialised. A hit on any of them lowers the pool, and when it reaches zero all of them are
 * killed together.
 */
using UnityEngine;
using Dorradex.Managers;

public class CentipedeBossRoomController : BossRoomController {
    /// <summary>
    /// This is a percent of the pooled maximum. For example, 66 with a pool of 300 gives 300 * 66 *
    /// 0.01 = 198.
    /// </summary>
    [SerializeField] int secondBossPercent;
    [SerializeField] int thirdBossPercent;

    float currHealth;
    float maxHealth;
    float secondBossHealth;
    float thirdBossHealth;
    bool secondPhase;
    bool thirdPhase;

    public override void Create(int difficulty) {
        base.Create(difficulty);

        foreach(var b in bosses) {
            b.gameObject.SetActive(true);
        }
    }

    protected override void InitBosses() {
        bosses[0].Init();
    }

    protected override void EndSpawnBosses() {
        bosses[0].EndSpawn();
    }

    protected override void InitBossBar() {
        // The pool is three times the first boss's maximum. A first boss with 100 health gives a
        // bar of 300.
        maxHealth = bosses[0].GetMaxHealth() * 3;
        currHealth = maxHealth;
        secondBossHealth = maxHealth * secondBossPercent * 0.01f;
        thirdBossHealth = maxHealth * thirdBossPercent * 0.01f;

        RunManager.Instance.GetUIManager().GetHudUI().InitBossBar((int)bosses[0].GetEnemyType(), bosses[0].IsMiniboss());
        RunManager.Instance.GetUIManager().GetHudUI().UpdateBossHealthBar(currHealth, maxHealth);
    }

    protected override void UpdateBossBar() {
        if(currHealth < secondBossHealth && !secondPhase) {
            secondPhase = true;
            bosses[1].Init();
        }

        if (currHealth < thirdBossHealth && !thirdPhase) {
            thirdPhase = true;
            bosses[2].Init();
        }

        // Once the pool is empty, every boss is killed with a player-sourced damage source,
        // whichever boss took the last hit.
        if (currHealth <= 0) {
            foreach (var boss in bosses) {
                boss.KillEnemy(RunManager.Instance.GetForcedDS(Source.Player));
            }
        }

        RunManager.Instance.GetUIManager().GetHudUI().UpdateBossHealthBar(currHealth, maxHealth);
    }

    protected override void OnEnemyHit(OnEnemyHit eventData) {
        // Once the pool is at zero, further hits are ignored, so the kill step does not run again.
        if (currHealth <= 0) {
            return;
        }

        foreach (var b in bosses) {
            if (b == eventData.Enemy) {
                currHealth -= eventData.DamageReceived;
                UpdateBossBar();
            }
        }
    }

    public bool IsFirstPhase() {
        return !secondPhase;
    }
}
