using System.Collections;
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;


/// <summary>
/// Applies the effects of equipped DNA upgrades during a run. conditions is indexed by upgrade id
/// and holds per-run state flags, such as "bonus currently applied" or "timer running".
/// </summary>
public class DnaUpgrades : MonoBehaviour
{
    private int prevDamageRed;
    private int roomsWithAnomaliesCount;
    private int prevDamageInc;
    private Coroutine coroutine24;
    private Coroutine coroutine26;

    private PlayerBehaviour player;
    private IEventBus eventManager;
    private ProgressionManager progressionManager;
    private UnlocksLibrary unlocksLibrary;
    private List<int> upgradesEquipped;
    private bool[] conditions;

    public void Init()
    {
        upgradesEquipped = new List<int>();
        eventManager = AppController.Instance.GetEventManager();
        progressionManager = AppController.Instance.GetProgressionManager();
        unlocksLibrary = AppController.Instance.GetStatsManager().GetUnlocksLibrary();
        // Replaces the empty list created above with the saved selection.
        upgradesEquipped = progressionManager.LoadEquippedUpgrades().Copy();

        // Only run start and completion are heard for the component's lifetime. The in-run events
        // are subscribed at each run start and dropped at completion.
        eventManager.Subscribe<OnRunStarted>(OnRunStarted);
        eventManager.Subscribe<OnRunCompleted>(OnRunCompleted);
    }

    void OnDestroy()
    {
        // Init may never have run on this object, so there can be nothing to unsubscribe.
        if (eventManager == null) 
            return;

        eventManager.Unsubscribe<OnRunStarted>(OnRunStarted);
        eventManager.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }

    private void SubscribeToRunEvents()
    {
        eventManager.Subscribe<OnPlayerHit>(OnPlayerHit);
        eventManager.Subscribe<OnPlayerHeal>(OnPlayerHeal);
        eventManager.Subscribe<OnWaveStarted>(OnWaveStarted);
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Subscribe<OnWavesFinished>(OnWavesFinished);
        eventManager.Subscribe<OnBossBattleStarted>(OnBossBattleStarted);
        eventManager.Subscribe<OnBossBattleFinished>(OnBossBattleFinished);
        eventManager.Subscribe<OnEnemySpawn>(OnEnemySpawn);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void UnsubscribeToRunEvents()
    {
        eventManager.Unsubscribe<OnPlayerHit>(OnPlayerHit);
        eventManager.Unsubscribe<OnPlayerHeal>(OnPlayerHeal);
        eventManager.Unsubscribe<OnWaveStarted>(OnWaveStarted);
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        eventManager.Unsubscribe<OnBossBattleStarted>(OnBossBattleStarted);
        eventManager.Unsubscribe<OnBossBattleFinished>(OnBossBattleFinished);
        eventManager.Unsubscribe<OnEnemySpawn>(OnEnemySpawn);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
    
    
    
    /** Events subscriptions */
    private void OnRunStarted(OnRunStarted eventData)
    {
        // Fresh flags every run. Every id checked with withCondition must be below 100, or
        // IsEquipped throws.
        conditions = new bool[100];
        roomsWithAnomaliesCount = 0;
        // Zeroed so the first room's "remove previous bonus" step removes nothing.
        prevDamageRed = 0;
        prevDamageInc = 0;
        
        player = RunManager.Instance.GetActivePlayer();

        // Only apply extra rewards this upgrade first time the run is started
        if (IsEquipped(25,false) && !progressionManager.CheckRunSaved())
        {
            progressionManager.EarnCells(GetValue(25, 0));
        }
        
        
        // Needs player assigned above, and runs before the in-run events can change health.
        CheckInitConditions();
        
        // Subscribe events
        SubscribeToRunEvents();
    }

    private void OnRunCompleted(OnRunCompleted eventData) => UnsubscribeToRunEvents();




    /** Public interface */
    /// <summary>
    /// return the list of equipped upgrades
    /// </summary>
    public List<int> GetEquippedUpgrades()
    {
        return upgradesEquipped;
    }
    
    
    /// <summary>
    /// Enforces the player wants to equip the upgrades given
    /// </summary>
    public void EquipUpgrades(List<int> ids)
    {
        upgradesEquipped = ids.Copy();
        // Saved straight away, so the selection survives without a separate save call.
        progressionManager.SaveEquippedUpgrades(upgradesEquipped);
        
    }

    /// <summary>
    /// Returns true if the upgrade is active and meets the conditions
    /// </summary>
    public bool IsEquipped(int id,bool withCondition = false)
    {
        // With withCondition false the flags are not read, so this is usable before any run has
        // started.
        bool val = upgradesEquipped.Contains(id);
        if (withCondition)
            val = val && conditions[id];

        return val;
    }

    /// <summary>
    /// Returns true if the upgrade is active and meets the conditions
    /// </summary>
    /// <param name="v">the values of the upgrade from the config</param>
    public bool IsEquipped(int id,bool withCondition, out List<int> v)
    {
        // v is filled even when the upgrade is not equipped.
        v = unlocksLibrary.upgrades[id].values;
        
        bool val = upgradesEquipped.Contains(id);
        if (withCondition)
            val = val && conditions[id];

        return val;

    }

    /// <summary>
    /// Returns true if the player has unlocked this upgrade
    /// </summary>
    public bool IsUnlocked(int id)
    {
        return progressionManager.IsUpgradeUnlocked(id);
    }

    /// <summary>
    /// Returns the value of an upgrade from the upgrades library
    /// </summary>
    public int GetValue(int id,int valueId = 0)
    {
        // Throws if id or valueId is outside the configured lists.
        return unlocksLibrary.upgrades[id].values[valueId];
    }

    /// <summary>
    /// Returns a list with the values of an upgrade from the upgrades library
    /// </summary>
    public List<int> GetValuesList(int id)
    {
        return unlocksLibrary.upgrades[id].values;
    }
    
    /// <summary>
    /// Return the cost of an upgrade
    /// </summary>
    public int GetUpgradeCost(int id)
    {
        return unlocksLibrary.upgrades[id].cost;
    }
    
    /// <summary>
    /// Checks the conditions of the upgrades required when we start a new run
    /// </summary>
    private void CheckInitConditions()
    {
        // Room -  Left Ventricle (Low HP): 20% of HP or less than 40HP 
        if (player.GetCurrentHealth() <= player.GetMaxHealth() * GetValue(3, 1) * 0.01f)
            conditions[3] = true;

        // Mold Cells: 20% of HP or less than 40HP
        if (IsEquipped(11,false) && !conditions[11])
        {
            // The flag keeps the bonus from stacking on repeated checks. OnPlayerHeal removes
            // exactly GetValue(11, 1) once health rises above the threshold.
            if (player.GetCurrentHealth() <= player.GetMaxHealth() * GetValue(11, 0) * 0.01f)
            {
                player.IncreaseAttackDamage(GetValue(11, 1));
                player.IncreaseDeflectDamage(GetValue(11, 1));
                conditions[11] = true;
            }
        }

        // Forced Growth: More than 60% of HP
        if (IsEquipped(14,false) && !conditions[14])
        {
            // Strictly above the threshold. At exactly the threshold the bonus is not granted, and
            // OnPlayerHit removes it.
            if (player.GetCurrentHealth() > player.GetMaxHealth() * GetValue(14, 1) * 0.01f)
            {
                player.IncreaseAttackDamage(GetValue(14, 0));
                player.IncreaseDeflectDamage(GetValue(14, 0));
                conditions[14] = true;
            }
        }
    }



    /** Events available */
    /// <summary>
    /// An enemy has spawned
    /// </summary>
    private void OnEnemySpawn(OnEnemySpawn eventData)
    {
        // Mechanical Act: Reduce by 5% but at miniboss or boss
        if (IsEquipped(12, false) && (eventData.Enemy.IsBoss() || eventData.Enemy.IsMiniboss()))
        {
            // The negated value is passed, so a positive config value lowers the boss's damage
            // reduction.
            eventData.Enemy.ReduceDamageTaken(-GetValue(12, 0));
            eventData.Enemy.IncreaseAttackDamage(GetValue(12, 1));
        }
    }
    
    /// <summary>
    /// The player has healed
    /// </summary>
    private void OnPlayerHeal(OnPlayerHeal eventData)
    {
        // Room - Left Ventricle (Low HP)
        if (player.GetCurrentHealth() > player.GetMaxHealth() * GetValue(3, 1) * 0.01f)
            conditions[3] = false;

        // Mold Cells: 20% of HP or less than 40HP
        if (IsEquipped(11,true))
        {
            if (player.GetCurrentHealth() > player.GetMaxHealth() * GetValue(11, 0) * 0.01f)
            {
                // Removes the same amount that was added, keeping attack and deflect damage
                // balanced.
                player.IncreaseAttackDamage(-GetValue(11, 1));
                player.IncreaseDeflectDamage(-GetValue(11, 1));
                conditions[11] = false;
            }
        }

        // Forced Growth: More than 60% of HP
        if (IsEquipped(14,false) && !conditions[14])
        {
            if (player.GetCurrentHealth() > player.GetMaxHealth() * GetValue(14, 1) * 0.01f)
            {
                player.IncreaseAttackDamage(GetValue(14, 0));
                player.IncreaseDeflectDamage(GetValue(14, 0));
                conditions[14] = true;
            }
        }
    }
    
    /// <summary>
    /// The player has hit an enemy
    /// </summary>
    private void OnPlayerHit(OnPlayerHit eventData)
    {
        // Left Ventricle Upgrade
        // Room - Left Ventricle (Low HP)
        if (player.GetCurrentHealth() <= player.GetMaxHealth() * GetValue(3, 1) * 0.01f)
            conditions[3] = true;

        // Protector Cells: Activate at boss room
        if (IsEquipped(4,true))
        {
            // Undoes the +100 applied at boss start. The flag keeps OnBossBattleFinished from
            // undoing it a second time.
            player.ReduceDamageTaken(-100);
            conditions[4] = false;
        }
        
        // Muscle Boost Hit
        conditions[10] = false;
        
        // Mold Cells
        if (IsEquipped(11,false) && !conditions[11])
        {
            if (player.GetCurrentHealth() <= player.GetMaxHealth() * GetValue(11, 0) * 0.01f)
            {
                player.IncreaseAttackDamage(GetValue(11, 1));
                player.IncreaseDeflectDamage(GetValue(11, 1));
                conditions[11] = true;
            }
        }
        // Forced Growth
        if (IsEquipped(14,true) )
        {
            if (player.GetCurrentHealth() <= player.GetMaxHealth() * GetValue(14, 1) * 0.01f)
            {
                player.IncreaseAttackDamage(-GetValue(14, 0));
                player.IncreaseDeflectDamage(-GetValue(14, 0));
                conditions[14] = false;
            }
        }

        // Perplexity:  The first hit of the run reduces the Damage Taken by 20%
        conditions[23] = false;
    }

    /// <summary>
    /// A wave in the current room has started
    /// </summary>
    private void OnWaveStarted(OnWaveStarted eventData)
    {
        // Only the first wave of each room recalculates the cell-based bonuses.
        if (eventData.CurrentWave == 0)
        {
            //Humanity's Fiber: every N cells, reduce Damage Taken by 1% (Max. 10%) [stacks]
            if (IsEquipped(1,false))
            {
                // The old bonus is removed before the new one is added, so values never stack
                // across rooms.
                player.ReduceDamageTaken(-prevDamageRed);
                // Integer division: value 1, step 20 and 130 cells give 1 * 6 = 6, then capped by
                // GetValue(1, 2). A step of 0 throws.
                prevDamageRed = GetValue(1, 0) * (progressionManager.GetCells() / GetValue(1, 1));
                if (prevDamageRed > GetValue(1, 2)) prevDamageRed = GetValue(1, 2);
                player.ReduceDamageTaken(prevDamageRed);
                
            }

            // Muscle Boost
            conditions[10] = true;
            
            // Bone Goo: For every 20 cells gained -> Increase all damage by 1% (Max 5%)
            if (IsEquipped(16,false))
            {
                // Same remove, recompute, reapply pattern as upgrade 1, applied to both attack and
                // deflect damage.
                player.IncreaseAttackDamage(-prevDamageInc);
                player.IncreaseDeflectDamage(-prevDamageInc);
                prevDamageInc = GetValue(16, 0) * (progressionManager.GetCells() / GetValue(16, 1));
                if (prevDamageInc > GetValue(16, 2)) prevDamageInc = GetValue(16, 2);
                player.IncreaseAttackDamage(prevDamageInc);
                player.IncreaseDeflectDamage(prevDamageInc);
            }

            // Perplexity
            conditions[23] = true;
        }
    }
    
    /// <summary>
    /// The wave manager notifies that there is no more waves in a room
    /// </summary>
    private void OnWavesFinished(OnWavesFinished eventData)
    {
        // Legs, Gyro and Oxygen Boost: Heal in Mutation room X
        if (IsEquipped(2,false) && eventData.Room.GetRoomType() == RoomType.Mutation)
        {
            player.Heal(GetValue(2, 0), false);
        }

        // Arterial Branches, Heal if HP is low
        if (IsEquipped(6,false) && eventData.Room.IsCombatRoom() && player.GetCurrentHealth() <= player.GetMaxHealth() * GetValue(6,1) * 0.01f)
        {
            player.Heal(GetValue(6, 0), false);
        }
        
        // Intelligent Design: After X anmolaly rooms increase 1 random mutation
        if (IsEquipped(15,false) && eventData.Room.HasAnomaly())
        {
            // Post-increment compares the old count. With value 3 the fourth anomaly room
            // triggers, then the count restarts at 0.
            if (roomsWithAnomaliesCount++ >= GetValue(15, 0))
            {
                // Upper bound exclusive: 0, 1 or 2, each family about a third of the time.
                int val = Random.Range(0, 3);
                if (val == 0)
                {
                    RunManager.Instance.GetDnaBoardManager().IncreaseAttribute(MutationFamily.Damage);
                }
                else if (val == 1)
                {
                    RunManager.Instance.GetDnaBoardManager().IncreaseAttribute(MutationFamily.Deflect);
                }
                else
                {
                    RunManager.Instance.GetDnaBoardManager().IncreaseAttribute(MutationFamily.Support);
                }

                roomsWithAnomaliesCount = 0;
            }
        }
        
        // Chance to gain more currency on combat rooms complete
        if (IsEquipped(23, true) && eventData.Room.IsCombatRoom())
        {
            // Healing Pack
            if (Random.value < 0.5f)
            {
                // Random.value below 0.5 heals; otherwise cell particles spawn. Roughly an even
                // split.
                player.Heal(GetValue(23, 0), false);
            }
            // Currency
            else
            {
                RunManager.Instance.GetParticleManager()
                    .SpawnCellParticles(player.GetPosition(), GetValue(23, 1));
            }
        }
    }

    /// <summary>
    /// An enemy in the current room has died
    /// </summary>
    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Mineral Exoskeleton: chance at normal enemies increase by N every X cells up to 20% for mineral cells Y
        if (IsEquipped(22,false))
        {
            // Integer-stepped like upgrade 1. Random.Range(0, 100) yields 0–99, so a chance of 20
            // succeeds 20% of the time.
            int chance = GetValue(22, 0) * (progressionManager.GetCells() / GetValue(22, 1));
            if (chance > GetValue(22,3)) chance = GetValue(22,3);
            if (Random.Range(0, 100) < chance)
            {
                AppController.Instance.GetProgressionManager().EarnCells(GetValue(22, 2));
                RunManager.Instance.GetParticleManager().DisplayCurrencyQuantity(GetValue(22, 2), CurrencyType.Cells, eventData.Enemy.GetPosition());
                
            }
        }
        
        // Lazy DNA, Decrease by 5% between rooms.
        if (conditions[26])
        {
            // A true flag means a timer is running. It is restarted so the window counts from the
            // latest death.
            StopCoroutine(coroutine26);
        }
        coroutine26 = StartCoroutine(ResetUpgrade26());
        
        conditions[26] = true;
        
    }

    /// <summary>
    /// A boss battle has started
    /// </summary>
    private void OnBossBattleStarted(OnBossBattleStarted eventData)
    {
        // Protector Cells: Activate at boss room
        if (IsEquipped(4,false))
        {
            // Flag 4 records that the +100 is in place, so only one of boss finish or player hit
            // removes it.
            player.ReduceDamageTaken(100);
            conditions[4] = true;
        }

        // Mechanical Act
        conditions[12] = true;

    }
    
    /// <summary>
    /// A boss battle has ended
    /// </summary>
    private void OnBossBattleFinished(OnBossBattleFinished eventData)
    {
        // Protector Cells: Deactivate when the boss room ends
        if (IsEquipped(4,true))
        {
            player.ReduceDamageTaken(-100);
            conditions[4] = false;
        }

        // Mechanical Act
        conditions[12] = false;

    }

    /// <summary>
    /// Player has parry an incoming attack
    /// </summary>
    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // Upon parrying, increase the active charge for a few seconds.
        if (IsEquipped(24,false))
        {
            // Charge is added only when no window is active. Later parries just restart the timer,
            // so the single removal in ResetUpgrade24 balances it.
            if (!conditions[24])
                player.IncreaseActiveCharge(GetValue(24,0));
            else
                StopCoroutine(coroutine24);

            coroutine24 = StartCoroutine(ResetUpgrade24());
            
            conditions[24] = true;
        }
    }

    // waits the configured seconds and then resets the upgrade
    private IEnumerator ResetUpgrade24()
    {
        // Scaled time. The configured value is whole seconds.
        yield return new WaitForSeconds(GetValue(24,1));
        
        conditions[24] = false;
        // Reverses the one increase granted when the window opened.
        player.IncreaseActiveCharge(-GetValue(24,0));

    }
    
    // waits the configured seconds and then resets the upgrade
    private IEnumerator ResetUpgrade26()
    {
        yield return new WaitForSeconds(GetValue(26,1));
        
        conditions[26] = false;

    }
}
