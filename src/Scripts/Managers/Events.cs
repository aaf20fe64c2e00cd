/*
 * Defines the payload classes sent through the event bus. Each derives from Event and is used as
 * the subscription key, as seen in EffectManager and CutscenesManager. Most carry public fields
 * that the constructor fills and that can be changed afterwards. Classes with no members only
 * signal that something happened. A few do more work: OnEnemyDeath substitutes a forced damage
 * source when given null, OnCutsceneFinished defaults its input map name, OnInputChanged has a
 * controller check, and OnKeyRebinded updates the button UI as soon as it is constructed.
 */
using Dorradex.Managers;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Event = Dorradex.Managers.Event;
using InputInteraction = Dorradex.Managers.InputInteraction;

/// <summary>
/// Carries no data, so subscribers react only to the fact that it was raised.
/// </summary>
public class DestroyAllBullets : Event
{
}

public class OnAlteredStateMaxBuff : Event
{
}

public class OnAnswerChosen : Event
{
    public DialogSO Dialog;

    public Answer Answer;

    /// <summary>
    /// The answer is the first parameter even though the dialog field is declared first.
    /// </summary>
    public OnAnswerChosen(Answer answer, DialogSO dialog)
    {
        Dialog = dialog;
        Answer = answer;
    }
}

public class OnArenaFinished : Event
{
}

public class OnArenaStarted : Event
{
}

public class OnAttributeIncreased : Event
{
    public MutationFamily Family;

    public int CurrLvl;

    /// <summary>
    /// The level passed in is stored as given; nothing here checks its range.
    /// </summary>
    public OnAttributeIncreased(MutationFamily family, int currLvl)
    {
        Family = family;
        CurrLvl = currLvl;
    }
}

public class OnBoomerangReachedMaxDist : Event
{
    public BoomerangBehaviour Boomerang;

    public OnBoomerangReachedMaxDist(BoomerangBehaviour boomerang)
    {
        Boomerang = boomerang;
    }
}

public class OnBossBattleFinished : Event
{
    public Boss Boss;

    public OnBossBattleFinished(Boss boss)
    {
        Boss = boss;
    }
}

public class OnBossBattleStarted : Event
{
    public Boss Boss;

    public OnBossBattleStarted(Boss boss)
    {
        Boss = boss;
    }
}

public class OnCampHealerUsed : Event
{
}

public class OnCellsSpent : Event
{
    public int CellsSpent;

    public OnCellsSpent(int cellsSpent)
    {
        CellsSpent = cellsSpent;
    }
}

public class OnChallengeCompleted : Event
{
    public ChallengeData ChallengeData;

    public OnChallengeCompleted(ChallengeData challengeData)
    {
        ChallengeData = challengeData;
    }
}

public class OnCharacterUnlocked : Event
{
}

public class OnCorruptedActiveLevelReached : Event
{
    public int Level;

    public OnCorruptedActiveLevelReached(int level)
    {
        Level = level;
    }
}

public class OnCorruptedBulletsAbsorbed : Event
{
    public int Bullets;

    public OnCorruptedBulletsAbsorbed(int bullets)
    {
        Bullets = bullets;
    }
}

public class OnCorruptedEyeMoved : Event
{
}

public class OnCorruptedShieldBroken : Event
{
}

/// <summary>
/// CutscenesManager fades its theme to silence over this many seconds when it receives this event.
/// </summary>
public class OnCreditsStartFading : Event
{
    public float FadeDuration;

    public OnCreditsStartFading(float fadeDuration)
    {
        FadeDuration = fadeDuration;
    }
}

public class OnCutsceneFinished : Event
{
    public string NewInputMap;

    /// <summary>
    /// With no argument, subscribers are told to switch to the input map named "Game".
    /// </summary>
    public OnCutsceneFinished(string inputMap = "Game")
    {
        NewInputMap = inputMap;
    }
}

public class OnCutsceneStarted : Event
{
}

public class OnCutsceneTriggered : Event
{
    public Collider Trigger;

    public OnCutsceneTriggered(Collider trigger)
    {
        Trigger = trigger;
    }
}

/// <summary>
/// Carries the damage source together with the hitbox it touched. The reset event below uses the
/// same pair, so a listener can undo what it applied to that collider.
/// </summary>
public class OnDamageSourceApplyEffect : Event
{
    public DamageSource DamageSource;

    public Collider Hitbox;

    public OnDamageSourceApplyEffect(DamageSource damageSource, Collider hitbox)
    {
        DamageSource = damageSource;
        Hitbox = hitbox;
    }
}

/// <summary>
/// Each collide event pairs the damage source with the collider it struck, whether a deflector, an
/// enemy, an obstacle or the player.
/// </summary>
public class OnDamageSourceDeflectorCollide : Event
{
    public DamageSource DamageSource;

    public Collider DeflectorCollider;

    public OnDamageSourceDeflectorCollide(DamageSource damageSource, Collider deflectorCollider)
    {
        DamageSource = damageSource;
        DeflectorCollider = deflectorCollider;
    }
}

public class OnDamageSourceEnemyCollide : Event
{
    public DamageSource DamageSource;

    public Collider EnemyHitbox;

    public OnDamageSourceEnemyCollide(DamageSource damageSource, Collider enemyHitbox)
    {
        DamageSource = damageSource;
        EnemyHitbox = enemyHitbox;
    }
}

public class OnDamageSourceObstacleCollide : Event
{
    public DamageSource DamageSource;

    public Collider Obstacle;

    public OnDamageSourceObstacleCollide(DamageSource damageSource, Collider obstacle)
    {
        DamageSource = damageSource;
        Obstacle = obstacle;
    }
}

public class OnDamageSourcePlayerCollide : Event
{
    public DamageSource DamageSource;

    public Collider PlayerHitbox;

    public OnDamageSourcePlayerCollide(DamageSource damageSource, Collider playerHitbox)
    {
        DamageSource = damageSource;
        PlayerHitbox = playerHitbox;
    }
}

public class OnDamageSourceResetEffect : Event
{
    public DamageSource DamageSource;

    public Collider Hitbox;

    public OnDamageSourceResetEffect(DamageSource damageSource, Collider hitbox)
    {
        DamageSource = damageSource;
        Hitbox = hitbox;
    }
}

public class OnDeflectableEnemyKill : Event
{
}

public class OnDeflectableStatsChanged : Event
{
    public int DamageIncPerc;

    public int CooldownRedPerc;

    public OnDeflectableStatsChanged(int damageIncPerc, int cooldownRedPerc)
    {
        DamageIncPerc = damageIncPerc;
        CooldownRedPerc = cooldownRedPerc;
    }
}

public class OnDialogFinished : Event
{
    public DialogSO Dialog;

    public bool InteractableAfter;

    public OnDialogFinished(DialogSO dialog, bool interactableAfter)
    {
        Dialog = dialog;
        InteractableAfter = interactableAfter;
    }
}

public class OnDialogTriggered : Event
{
}

public class OnDnaSpent : Event
{
    public int DnaSpent;

    public int CurrentDna;

    public int CurrentRunDNA;

    /// <summary>
    /// Three separate counts: the amount just spent, the DNA total now held, and the DNA total for
    /// the current run.
    /// </summary>
    public OnDnaSpent(int dnaSpent, int currentDna, int currentRunDNA)
    {
        DnaSpent = dnaSpent;
        CurrentDna = currentDna;
        CurrentRunDNA = currentRunDNA;
    }
}

public class OnElectrifyingEnemy : Event
{
    public EnemyBehaviour Enemy;

    public OnElectrifyingEnemy(EnemyBehaviour enemy)
    {
        Enemy = enemy;
    }
}

public class OnEnemyAlteredStateApplied : Event
{
    public EnemyBehaviour Enemy;

    public Effect AlteredState;

    public OnEnemyAlteredStateApplied(EnemyBehaviour enemy, Effect alteredState)
    {
        Enemy = enemy;
        AlteredState = alteredState;
    }
}

public class OnEnemyDeath : Event
{
    /// <summary>
    /// These fields are readonly, unlike the other events, so they cannot be reassigned after
    /// construction.
    /// </summary>
    public readonly EnemyBehaviour Enemy;
    public readonly DamageSource DamageSource;

    public OnEnemyDeath(EnemyBehaviour enemy, DamageSource damageSource)
    {
        Enemy = enemy;
        // A null source is swapped for the run's forced source of type None, so subscribers
        // receive a non-null DamageSource whenever the run manager returns one.
        if (damageSource != null)
            DamageSource = damageSource;
        else
            DamageSource = RunManager.Instance.GetForcedDS(Source.None);
    }
}

public class OnEnemyHeal : Event
{
    public EnemyBehaviour Enemy;

    public OnEnemyHeal(EnemyBehaviour enemy)
    {
        Enemy = enemy;
    }
}

/// <summary>
/// Unlike OnEnemyDeath, this stores the damage source unchanged, so it can be null and listeners
/// must check it.
/// </summary>
public class OnEnemyHit : Event
{
    public EnemyBehaviour Enemy;

    public DamageSource DamageSource;

    public float DamageReceived;

    public OnEnemyHit(EnemyBehaviour enemy, DamageSource damageSource, float damageReceived)
    {
        Enemy = enemy;
        DamageSource = damageSource;
        DamageReceived = damageReceived;
    }
}

public class OnEnemyKnockedCollide : Event
{
    public EnemyBehaviour Enemy;

    public OnEnemyKnockedCollide(EnemyBehaviour enemy)
    {
        Enemy = enemy;
    }
}

/// <summary>
/// Only the damage amount is carried, with no reference to the enemy involved.
/// </summary>
public class OnEnemyPlayerCollide : Event
{
    public float Damage;

    public OnEnemyPlayerCollide(float damage)
    {
        Damage = damage;
    }
}

public class OnEnemySpawn : Event
{
    public EnemyBehaviour Enemy;

    public OnEnemySpawn(EnemyBehaviour enemy)
    {
        Enemy = enemy;
    }
}

public class OnExplosionTriggered : Event
{
}

public class OnEyeReachedDestination : Event
{
    public CorruptedEye Eye;

    public OnEyeReachedDestination(CorruptedEye eye)
    {
        Eye = eye;
    }
}

public class OnEyeSkipAttack : Event
{
    public CorruptedEye Eye;

    public OnEyeSkipAttack(CorruptedEye eye)
    {
        Eye = eye;
    }
}

public class OnGamePaused : Event
{
}

public class OnGameUnpaused : Event
{
}

public class OnGrabBoomerang : Event
{
    public BoomerangBehaviour Boomerang;

    public OnGrabBoomerang(BoomerangBehaviour boomerang)
    {
        Boomerang = boomerang;
    }
}

public class OnGrabFist : Event
{
    public FistBehaviour Fist;

    public OnGrabFist(FistBehaviour fist)
    {
        Fist = fist;
    }
}

public class OnGunslingerChargesUpdate : Event
{
    public int Charges;

    public OnGunslingerChargesUpdate(int charges)
    {
        Charges = charges;
    }
}

public class OnGunslingerEnergyFinished : Event
{
}

public class OnGunslingerTurretSpawn : Event
{
    public GunslingerTurret Turret;

    public OnGunslingerTurretSpawn(GunslingerTurret turret)
    {
        Turret = turret;
    }
}

public class OnInputChanged : Event
{
    public InputType NewInputType;

    public OnInputChanged(InputType newInputType)
    {
        NewInputType = newInputType;
    }

    /// <summary>
    /// Only the Controller input type returns true; every other type counts as not a controller.
    /// </summary>
    public bool IsController()
    {
        return NewInputType == InputType.Controller;
    }
}

public class OnInputMapSwitched : Event
{
    public string NewInputMap;

    public OnInputMapSwitched(string newInputMap)
    {
        NewInputMap = newInputMap;
    }
}

public class OnInsightAcquired : Event
{
    public int QuestId;

    public int InsightId;

    /// <summary>
    /// The quest id comes first as a parameter but is assigned second; the order of assignment has
    /// no effect.
    /// </summary>
    public OnInsightAcquired(int questId, int insightId)
    {
        InsightId = insightId;
        QuestId = questId;
    }
}

public class OnKeyRebindCheckDuplicates : Event
{
    public InputAction Action;

    public string BindingGroup;

    public OnKeyRebindCheckDuplicates(InputAction action, string bindingGroup)
    {
        Action = action;
        BindingGroup = bindingGroup;
    }
}

public class OnKeyRebinded : Event
{
    public InputInteraction Interaction;

    /// <summary>
    /// The constructor does not set this, so it stays false unless a caller assigns it afterwards.
    /// </summary>
    public bool FirstTime;

    /// <summary>
    /// The translated button text and button name are passed straight to the UI and are not stored
    /// on the event.
    /// </summary>
    public OnKeyRebinded(InputInteraction inputInteraction, string translatedButton, string buttonName)
    {
        Interaction = inputInteraction;

        // Set UI Btn Sprite
        var inputManager = AppController.Instance.GetInputManager();
        // This UI update runs when the event object is created, not when it is published. Creating
        // one therefore changes the displayed button even if it is never sent.
        inputManager.GetInputUI().SetButtonAndSpriteOfInput(inputInteraction, inputManager.UsingController(),
            translatedButton, buttonName);
    }
}

public class OnKeyRebindStarted : Event
{
}

public class OnLeaderboardGet : Event
{
    /// <summary>
    /// Holds the entries as a leaderboard response from PlayFab's client models, tagged with which
    /// leaderboard they belong to.
    /// </summary>
    public List<PlayerLeaderboardEntry> Entries;

    public LeaderboardType LeaderboardType;

    public OnLeaderboardGet(List<PlayerLeaderboardEntry> entries, LeaderboardType leaderboardType)
    {
        Entries = entries;
        LeaderboardType = leaderboardType;
    }
}

public class OnLightfistMarkAdded : Event
{
    public int MarksAdded;

    public EnemyBehaviour Enemy;

    public OnLightfistMarkAdded(int marksAdded, EnemyBehaviour enemy)
    {
        MarksAdded = marksAdded;
        Enemy = enemy;
    }
}

public class OnLightfistMarkBreak : Event
{
    public int MarksBroken;

    public int MarksLeft;

    public EnemyBehaviour Enemy;

    /// <summary>
    /// Carries both the marks removed and the marks remaining on that enemy, so listeners need not
    /// track the count themselves.
    /// </summary>
    public OnLightfistMarkBreak(int marksBroken, int marksLeft, EnemyBehaviour enemy)
    {
        MarksBroken = marksBroken;
        MarksLeft = marksLeft;
        Enemy = enemy;
    }
}

public class OnLightfistReleaseDeflect : Event
{
    /// <summary>
    /// True only when the deflect was released at maximum charge.
    /// </summary>
    public bool MaxCharged;

    public OnLightfistReleaseDeflect(bool maxCharged)
    {
        MaxCharged = maxCharged;
    }
}

public class OnMaxResearchReached : Event
{
}

public class OnOoglesPet : Event
{
}

public class OnPlayerActiveFinished : Event
{
}
