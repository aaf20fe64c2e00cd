/*
 * Tracks challenge progress in the saved progression data and drives it from game events. Init
 * subscribes to the events that count at any time, while OnRunStarted subscribes the combat or
 * survival handlers by game mode and OnRunCompleted unsubscribes them. Per-run boolean flags are
 * armed when a run, fight, world or room starts, cleared by disqualifying events, and read when
 * that stretch finishes. Progress adds to a challenge's counter, and once the counter reaches the
 * challenge's first data value, CompleteChallenge grants the unlock, unlocks the matching
 * achievement, saves, publishes OnChallengeCompleted and queues a pop-up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Dorradex.Managers;

public class Challenges : MonoBehaviour
{
    //Run Variables
    #region Run Related Variables
    private bool bossOrMinibossKillNoAttack;
    /// <summary>
    /// Latched true by a no-attack boss or miniboss kill and cleared only in OnRunStarted, so both
    /// can be set by different fights in one run; when both are true, challenge 2 progresses.
    /// </summary>
    private bool bossKilledDone;
    private bool minibossKilledDone;
    private bool bossKillNoDash;
    private bool minibossKillNoDeflect;
    private bool beatGameNoActive;
    private bool beatWorldNoDeflect;
    private bool minibossKillNoHit;
    private bool bossKillNoHit;
    /// <summary>
    /// Set true in OnWorldSelected and cleared by OnCampHealerUsed; OnWorldFinished reads it for
    /// challenge 115.
    /// </summary>
    private bool beatWorldNoSafePoint;
    private bool beatWorldNoSpendCells;
    /// <summary>
    /// Set true when a survival room starts and cleared by a dash or a hit; read in OnWavesFinished
    /// for challenge 170.
    /// </summary>
    private bool survivalNoHitNoDash;
    #endregion

    /// <summary>
    /// Set while a pop-up coroutine holds the shared pop-up widgets, so pop-ups queued at the same
    /// moment wait and show one after another.
    /// </summary>
    private bool usingPopUp;

    /// <summary>
    /// Assigned in OnRunStarted; the run-event handlers dereference it, so they rely on a run
    /// having started first.
    /// </summary>
    private PlayerBehaviour player;

    private EventManager eventManager;
    private UnlocksLibrary unlocksLibrary;
    private ProgressionManager progressionManager;
    /// <summary>
    /// Assigned in OnRunStarted and read by OnSkillEquipped to inspect the mutation inventory.
    /// </summary>
    private DnaBoardManager dnaBoardManager;
 
    [SerializeField] private ChallengeLibrary challengeLibrary;
    [SerializeField] private CanvasGroup challengePopUp;
    [SerializeField] private Image challengeImage;
    [SerializeField] private Localization.LocalizeTM challengeTitle;
    [SerializeField] private Localization.LocalizeTM challengeDesc;

    #region Init and Run Methods
    /// <summary>
    /// Must run before any other method, since it fills the manager references that all of them
    /// use. Already-completed challenges are re-sent as achievements before the event handlers are
    /// attached.
    /// </summary>
    public void Init()
    {
        eventManager = AppController.Instance.GetEventManager();
        progressionManager = AppController.Instance.GetProgressionManager();
        unlocksLibrary = AppController.Instance.GetStatsManager().GetUnlocksLibrary();

        ValidateAchivementsUnlocked();

        eventManager.Subscribe<OnRunStarted>(OnRunStarted);
        eventManager.Subscribe<OnRunCompleted>(OnRunCompleted);
        eventManager.Subscribe<OnMaxResearchReached>(OnMaxResearchReached);
        eventManager.Subscribe<OnDialogFinished>(OnDialogFinished);
        eventManager.Subscribe<OnUpgradeUnlocked>(OnUpgradeUnlocked);
        eventManager.Subscribe<OnOoglesPet>(OnOoglesPet);
    }

    void OnDestroy()
    {
        // Covers a component destroyed before Init ran, when there is nothing to unsubscribe.
        if(eventManager == null)
        {
            return;
        }

        eventManager.Unsubscribe<OnRunStarted>(OnRunStarted);
        eventManager.Unsubscribe<OnRunCompleted>(OnRunCompleted);
        eventManager.Unsubscribe<OnMaxResearchReached>(OnMaxResearchReached);
        eventManager.Unsubscribe<OnDialogFinished>(OnDialogFinished);
        eventManager.Unsubscribe<OnUpgradeUnlocked>(OnUpgradeUnlocked);
        eventManager.Unsubscribe<OnOoglesPet>(OnOoglesPet);
    }

    /// <summary>
    /// Each subscription here must have a matching Unsubscribe in UnsubscribeToStandardRunEvents,
    /// or the handler keeps firing after the run ends.
    /// </summary>
    private void SubscribeToStandardRunEvents()
    {
        //Combat Runs
        eventManager.Subscribe<OnBossBattleStarted>(OnBossBattleStarted);
        eventManager.Subscribe<OnBossBattleFinished>(OnBossBattleFinished);
        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Subscribe<OnSlasherCloneKill>(OnSlasherCloneKill);
        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnPlayerHit>(OnPlayerHit);
        eventManager.Subscribe<OnSparkOrbitStarted>(OnSparkOrbitStarted);
        eventManager.Subscribe<OnEnemyKnockedCollide>(OnEnemyKnockedCollide);
        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnCorruptedShieldBroken>(OnCorruptedShieldBroken);
        eventManager.Subscribe<OnWavesFinished>(OnWavesFinished);
        eventManager.Subscribe<OnWorldFinished>(OnWorldFinished);

        //Metrics
        eventManager.Subscribe<OnRewardItemBought>(OnRewardItemBought);
        eventManager.Subscribe<OnCharacterUnlocked>(OnCharacterUnlocked);
        eventManager.Subscribe<OnCampHealerUsed>(OnCampHealerUsed);
        eventManager.Subscribe<OnWorldSelected>(OnWorldSelected);
        eventManager.Subscribe<OnCellsSpent>(OnCellsSpent);
        eventManager.Subscribe<OnEnemyAlteredStateApplied>(OnEnemyAlteredStateApplied);
        eventManager.Subscribe<OnDeflectableEnemyKill>(OnDeflectableEnemyKill);
        eventManager.Subscribe<OnSkillEquipped>(OnSkillEquipped);
        eventManager.Subscribe<OnAttributeIncreased>(OnAttributeIncreased);
        eventManager.Subscribe<OnAlteredStateMaxBuff>(OnAlteredStateMaxBuff);
        eventManager.Subscribe<OnRoomStarted>(OnRoomStarted);
        eventManager.Subscribe<OnCorruptedBulletsAbsorbed>(OnCorruptedBulletsAbsorbed);
    }

    private void UnsubscribeToStandardRunEvents()
    {
        eventManager.Unsubscribe<OnBossBattleStarted>(OnBossBattleStarted);
        eventManager.Unsubscribe<OnBossBattleFinished>(OnBossBattleFinished);
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Unsubscribe<OnSlasherCloneKill>(OnSlasherCloneKill);
        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Unsubscribe<OnPlayerHit>(OnPlayerHit);
        eventManager.Unsubscribe<OnSparkOrbitStarted>(OnSparkOrbitStarted);
        eventManager.Unsubscribe<OnEnemyKnockedCollide>(OnEnemyKnockedCollide);
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnCorruptedShieldBroken>(OnCorruptedShieldBroken);
        eventManager.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        eventManager.Unsubscribe<OnWorldFinished>(OnWorldFinished);

        //Metrics
        eventManager.Unsubscribe<OnRewardItemBought>(OnRewardItemBought);
        eventManager.Unsubscribe<OnCharacterUnlocked>(OnCharacterUnlocked);
        eventManager.Unsubscribe<OnCampHealerUsed>(OnCampHealerUsed);
        eventManager.Unsubscribe<OnWorldSelected>(OnWorldSelected);
        eventManager.Unsubscribe<OnCellsSpent>(OnCellsSpent);
        eventManager.Unsubscribe<OnEnemyAlteredStateApplied>(OnEnemyAlteredStateApplied);
        eventManager.Unsubscribe<OnDeflectableEnemyKill>(OnDeflectableEnemyKill);
        eventManager.Unsubscribe<OnSkillEquipped>(OnSkillEquipped);
        eventManager.Unsubscribe<OnAttributeIncreased>(OnAttributeIncreased);
        eventManager.Unsubscribe<OnAlteredStateMaxBuff>(OnAlteredStateMaxBuff);
        eventManager.Unsubscribe<OnRoomStarted>(OnRoomStarted);
        eventManager.Unsubscribe<OnCorruptedBulletsAbsorbed>(OnCorruptedBulletsAbsorbed);
    }

    private void SubscribeToSurvivalRunEvents()
    {
        eventManager.Subscribe<OnSurvivalBombDeflected>(OnSurvivalBombDeflected);
    }

    private void UnsubscribeToSurvivalRunEvents()
    {
        eventManager.Unsubscribe<OnSurvivalBombDeflected>(OnSurvivalBombDeflected);
    }

    /// <summary>
    /// The player and board manager are fetched before the mode check, so they are refreshed in
    /// every mode. In Arrowman mode the main-menu stage returns early, and OnRunCompleted makes the
    /// same check, so the subscribe and unsubscribe calls stay paired.
    /// </summary>
    void OnRunStarted(OnRunStarted eventData)
    {
        player = RunManager.Instance.GetActivePlayer();
        dnaBoardManager = RunManager.Instance.GetDnaBoardManager();

        if(AppController.Instance.GetGameMode() == GameMode.Arrowman)
        {
            if(progressionManager.GetGameStage() == GameStage.MainMenu)
            {
                return;
            }

            // These flags and counters measure a single run, so they restart here: challenge 108
            // counts shop purchases per run and 170 counts survival rooms cleared without a hit or
            // dash.
            minibossKilledDone = false;
            bossKilledDone = false;
            beatGameNoActive = true;

            ResetProgress(108);
            ResetProgress(170);

            SubscribeToStandardRunEvents();
        }
        else if(AppController.Instance.GetGameMode() == GameMode.Survival)
        {
            SubscribeToSurvivalRunEvents();
        }        
    }

    void OnRunCompleted(OnRunCompleted eventData)
    {
        if (AppController.Instance.GetGameMode() == GameMode.Arrowman)
        {
            if (progressionManager.GetGameStage() == GameStage.MainMenu)
            {
                return;
            }

            if (eventData.PlayerIsDead)
            {
                Progress(101);
            }               

            UnsubscribeToStandardRunEvents();
        }
        else if (AppController.Instance.GetGameMode() == GameMode.Survival)
        {
            // Compares run time in minutes with the challenge's second data value; with a value of
            // 10, a 600-second run qualifies because 600 / 60 = 10.
            if (RunManager.Instance.GetRunTimerInSeconds() / 60 >= GetValue(97, 1))
            {
                Progress(97);
            }                

            UnsubscribeToSurvivalRunEvents();
        }
    }
    #endregion

    #region Challenge Methods
    /// <summary>
    /// Achievement names are built from the challenge index, so achievement_N always pairs with
    /// challenge N. Every completed challenge is pushed again, so achievements earned while the
    /// platform was unreachable are restored at start-up.
    /// </summary>
    public void ValidateAchivementsUnlocked()
    {
        for (int i = 0; i < progressionManager.GetDataToSave().progressionChallenges.Length; i++)
        {
            if (IsUnlocked(i))
            {
                AppController.Instance.GetSteamManager().UnlockAchievement("achievement_" + i);
            }
        }
    }

    /// <summary>
    /// Completed challenges are ignored, so counters never rise past completion. Example: with a
    /// target (data value 0) of 5 and a counter at 4, one call makes it 5, which is at least 5, so
    /// the challenge completes and CompleteChallenge saves. Below the target, the new counter is
    /// saved here instead.
    /// </summary>
    private void Progress(int id, int progressAmount = 1)
    {
        if (IsUnlocked(id))
        {
            return;
        }

        progressionManager.GetDataToSave().progressionChallenges[id].currentProgress += progressAmount;

        if (progressionManager.GetDataToSave().progressionChallenges[id].currentProgress >= GetValue(id, 0))
        {
            CompleteChallenge(id, true);
            Debug.Log("Challenge " + id + " unlocked.");
        }
        else
        {
            progressionManager.SaveGame();
        }
    }

    /// <summary>
    /// Used for streak challenges that must be reached without a breaking action. The zero is not
    /// saved here; it reaches disk with the next SaveGame call. Completed challenges keep their
    /// counter.
    /// </summary>
    private void ResetProgress(int id)
    {
        if (IsUnlocked(id))
        {
            return;
        }

        progressionManager.GetDataToSave().progressionChallenges[id].currentProgress = 0;
    }

    public bool IsUnlocked(int id)
    {
        // The completed state is stored as an int, where 1 means done and any other value means
        // not done.
        return progressionManager.GetDataToSave().progressionChallenges[id].completed == 1;
    }

    /// <summary>
    /// The unlock and the achievement are granted only when the challenge is not yet marked done,
    /// so a repeat call grants nothing twice. With saveData true, the completed flag is set and
    /// saved before the event goes out, so listeners see it as unlocked. The event is published for
    /// every type, but the pop-up is shown only for challenges that unlock something.
    /// </summary>
    private void CompleteChallenge(int id, bool saveData)
    {
        ChallengeData challengeData = AppController.Instance.GetStatsManager().GetUnlocksLibrary().challenges[id];

        if(!IsUnlocked(id))
        {
            UnlockChallenge(challengeData);
            AppController.Instance.GetSteamManager().UnlockAchievement("achievement_" + id);
        }

        if(saveData)
        {
            progressionManager.GetDataToSave().progressionChallenges[id].completed = 1;

            progressionManager.SaveGame();

            eventManager.Publish(new OnChallengeCompleted(challengeData));

            if (challengeData.type != UnlockType.None)
            {
                StartCoroutine(ShowPopUp(challengeData));
            }
        }
    }

    /// <summary>
    /// The unlock field is read as a CharacterType for character and skin rewards and as a skill
    /// index for essence and specimen skill rewards. Skin rewards always pass 1 as the second
    /// argument.
    /// </summary>
    private void UnlockChallenge(ChallengeData challengeData)
    {
        if(challengeData.type == UnlockType.None)
        {
            return;
        }

        if (challengeData.type == UnlockType.Character)
        {
            progressionManager.UnlockCharacter((CharacterType)challengeData.unlock);
        }        
        else if(challengeData.type == UnlockType.Essence)
        {
            progressionManager.UnlockSkill(SkillType.Essence, challengeData.unlock, true);
        }
        else if (challengeData.type == UnlockType.CharacterSkin)
        {
            progressionManager.UnlockCharacterSkin((CharacterType)challengeData.unlock, 1);
        }
        else if(challengeData.type == UnlockType.SpecimenSkill)
        {
            progressionManager.UnlockSkill(SkillType.Specimen, challengeData.unlock, true);
        }
        else
        {
            Debug.LogError("Challenge id type not found, will not unlock anything.");
        }
    }

    /// <summary>
    /// Index 0 is the completion target used by Progress; index 1 holds a second threshold for some
    /// challenges, such as 97, 109 and 113.
    /// </summary>
    public int GetValue(int challengeId, int valueId)
    {
        return unlocksLibrary.challenges[challengeId].data[valueId];
    }

    /// <summary>
    /// Waits one frame at a time until any earlier pop-up releases the widgets. The description key
    /// is challenge_ plus the id, and its &lt;0&gt; placeholder is filled with the target only when
    /// the target is positive. Realtime waits ignore time scale, so the pop-up stays for 4 seconds
    /// and then allows 0.3 seconds for the fade-out before the widgets are released.
    /// </summary>
    IEnumerator ShowPopUp(ChallengeData data)
    {
        while(usingPopUp)
        {
            yield return null;
        }

        usingPopUp = true;

        if(data.type == UnlockType.Character)
        {
            challengeTitle.SetLocalizationKey("unlockPopUp_character");
        }
        else if(data.type == UnlockType.Essence)
        {
            challengeTitle.SetLocalizationKey("unlockPopUp_essence");
        }
        else if (data.type == UnlockType.CharacterSkin)
        {
            challengeTitle.SetLocalizationKey("unlockPopUp_proficiency");
        }
        else if(data.type == UnlockType.SpecimenSkill)
        {
            challengeTitle.SetLocalizationKey("unlockPopUp_specimenSkill");
        }

        challengeDesc.SetLocalizationKey("challenge_" + data.id);
        int value = GetValue(data.id, 0);

        if (value > 0)
        {
            challengeDesc.ReplaceText("<0>", value.ToString());
        }

        challengeImage.sprite = challengeLibrary.ReturnChallengeBasedOnId(data.id).icon;

        AppController.Instance.FadeScreen(challengePopUp, 1, 0.3f);
        yield return new WaitForSecondsRealtime(4f);
        AppController.Instance.FadeScreen(challengePopUp, 0, 0.3f);
        yield return new WaitForSecondsRealtime(0.3f);

        usingPopUp = false;
    }
    #endregion

    #region Run Events
    void OnRoomStarted(OnRoomStarted eventData)
    {
        if(eventData.RoomType == RoomType.Survival)
        {
            survivalNoHitNoDash = true;
        }
    } 
    #endregion

    #region Combat Events
    /// <summary>
    /// Arms the no-attack, no-hit, no-dash and no-deflect conditions at the start of each boss
    /// fight; handlers for attack, hit, dash and deflect clear them during the fight.
    /// </summary>
    void OnBossBattleStarted(OnBossBattleStarted eventData)
    {
        bossOrMinibossKillNoAttack = true;
        minibossKillNoHit = true; 
        bossKillNoHit = true; 
        bossKillNoDash = true; 
        minibossKillNoDeflect = true; 
    }

    void OnBossBattleFinished(OnBossBattleFinished eventData)
    {
        // Crystal Shell and Corrupted are excluded from the generic boss branch; Corrupted has its
        // own block below. The boss test comes first, so an enemy passing both IsBoss and
        // IsMiniboss is handled only as a boss.
        if (eventData.Boss.IsBoss() && eventData.Boss.GetEnemyType() != EnemyType.CrystalShell && eventData.Boss.GetEnemyType() != EnemyType.Corrupted)
        {
            Progress(0);

            if(bossOrMinibossKillNoAttack)
            {
                bossKilledDone = true;
            }

            if(bossKillNoHit)
            {
                Progress(111);
            }

            if (player.GetCharacterType() == CharacterType.Gunslinger)
            {
                if(bossKillNoDash)
                {
                    Progress(176);
                }
            }
        }
        else if (eventData.Boss.IsMiniboss())
        {
            if (bossOrMinibossKillNoAttack)
            {
                minibossKilledDone = true;
            }

            if (minibossKillNoHit)
            {
                Progress(110);
            }

            if (player.GetCharacterType() == CharacterType.Lightfist)
            {
                // The Lightfist no-deflect miniboss challenge counts only after at least one world
                // has been completed in this run.
                if(RunManager.Instance.GetWorldsCompleted() >= 1)
                {
                    if(minibossKillNoDeflect)
                    {
                        Progress(190);
                    }
                }
            }
        }

        if (minibossKilledDone && bossKilledDone)
        {
            Progress(2);
        }

        if(eventData.Boss.GetEnemyType() == EnemyType.Corrupted)
        {
            Progress(3);

            // beatGameNoActive is armed at run start and cleared by any active use, so challenge
            // 79 needs a whole run without one.
            if(beatGameNoActive)
            {
                Progress(79);
            }

            // Strain levels 1 to 5 map to challenges 80 to 84; any other level progresses none of
            // them.
            int corruptedLvl = AppController.Instance.GetSelectedVirusStrainLvl();
            if (corruptedLvl == 1)
            {
                Progress(80);
            }
            else if (corruptedLvl == 2)
            {
                Progress(81);
            }
            else if (corruptedLvl == 3)
            {
                Progress(82);
            }
            else if (corruptedLvl == 4)
            {
                Progress(83);
            }
            else if (corruptedLvl == 5)
            {
                Progress(84);
            }

            // The scene character's enum value is an offset from 89, so value 0 progresses 89 and
            // value 5 progresses 94. Challenge 95 then needs all six of these completed.
            Progress(89 + (int)AppController.Instance.GetSceneCharacter());

            if (IsUnlocked(89) && IsUnlocked(90) && IsUnlocked(91)
                && IsUnlocked(92) && IsUnlocked(93) && IsUnlocked(94))
            {
                Progress(95);
            }
        }

        if(eventData.Boss.GetEnemyType() == EnemyType.HornedGiant)
        {
            Progress(10);
        }
        else if(eventData.Boss.GetEnemyType() == EnemyType.Bastion)
        {
            Progress(11);
        }
        else if (eventData.Boss.GetEnemyType() == EnemyType.ToxicTentacles)
        {
            Progress(12);
        }
        else if (eventData.Boss.GetEnemyType() == EnemyType.Serpent)
        {
            Progress(13);
        }
        else if (eventData.Boss.GetEnemyType() == EnemyType.McQueen)
        {
            Progress(14);
        }
        else if (eventData.Boss.GetEnemyType() == EnemyType.Obelisk)
        {
            Progress(15);
        }
        else if (eventData.Boss.GetEnemyType() == EnemyType.Centipede)
        {
            Progress(16);
        }
        else if (eventData.Boss.GetEnemyType() == EnemyType.Spider)
        {
            Progress(17);
        }
    }

    /// <summary>
    /// Subscribed in Init, so these dialogs count in and out of runs; dialog ids other than 3, 9
    /// and 11 do nothing.
    /// </summary>
    void OnDialogFinished(OnDialogFinished eventData)
    {
        if(eventData.Dialog.id == 3)
        {
            Progress(122);
        }
        else if(eventData.Dialog.id == 9)
        {
            Progress(4);
        }
        else if(eventData.Dialog.id == 11)
        {
            Progress(152);
        }
    }

    public void UnlockSpark()
    {
        Progress(1);
    }

    /// <summary>
    /// Maps each character to one challenge from 70 to 75; characters not listed progress nothing.
    /// </summary>
    public void CompleteMaxProficiency(CharacterType character)
    {
        if (character == CharacterType.Arrow)
        {
            Progress(70);
        }
        else if (character == CharacterType.Slasher)
        {
            Progress(71);
        }
        else if (character == CharacterType.Gunslinger)
        {
            Progress(72);
        }
        else if (character == CharacterType.Spark)
        {
            Progress(73);
        }
        else if (character == CharacterType.Lightfist)
        {
            Progress(74);
        }
        else if (character == CharacterType.Corrupted)
        {
            Progress(75);
        }
    }

    void OnPlayerAttack(OnPlayerAttack eventData)
    {
        // Clears the no-attack condition for the current fight; it is armed again only when the
        // next boss fight starts.
        bossOrMinibossKillNoAttack = false;

        // Any attack breaks the boomerang kill streak (162), the boomerang parry streak (163) and
        // the double fist kill streak (191).
        ResetProgress(162);
        ResetProgress(163);
        ResetProgress(191);
    }

    /// <summary>
    /// Every kill advances 119, 120 and 121 together; they differ only in their targets.
    /// </summary>
    void OnEnemyDeath(OnEnemyDeath eventData)
    {
        Progress(119);
        Progress(120);
        Progress(121);

        if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang)
        {
            Progress(162);
        }

        if(player.GetCharacterType() == CharacterType.Slasher)
        {
            // The kill counts for 168 only when the damage source is the Slasher's own sword
            // object.
            if(eventData.DamageSource == (MonoBehaviour)((Slasher)player).GetSword())
            {
                Progress(168);
            }
        }

        if(player.GetCharacterType() == CharacterType.Gunslinger)
        {
            GunslingerTurret[] turrets = ((Gunslinger)player).GetTurrets().ToArray();
            // Stops at the first turret that claims the damage source, so one kill adds at most
            // one to challenge 175.
            for (int i = 0; i < turrets.Length; i++)
            {
                if(turrets[i].IsDamageSourceFromTurret(eventData.DamageSource.GetId()))
                {
                    Progress(175);
                    break;
                }
            }

            if (!IsUnlocked(177))
            {
                // The cast to ProjectileBehaviour relies on a Projectile damage type meaning the
                // source is that class.
                if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
                {
                    if (((ProjectileBehaviour)eventData.DamageSource).IsDeflectedByPlayer())
                    {
                        Progress(177);
                    }
                }
            }
        }

        if(player.GetCharacterType() == CharacterType.Spark)
        {
            if(((Spark)player).GetActiveDS() == (MonoBehaviour)eventData.DamageSource)
            {
                Progress(184);
            }
        }

        if (player.GetCharacterType() == CharacterType.Lightfist)
        {
            if(((Lightfist)player).GetDoubleFistId() == eventData.DamageSource.GetId())
            {
                Progress(191);
            }
        }

        if (eventData.DamageSource.GetDamageType() == DamageType.Orb)
        {
            // The cast relies on the Orb damage type meaning the source is an OrbBehaviour; only
            // the Coming and Attacking states count.
            OrbBehaviour orb = (OrbBehaviour)eventData.DamageSource;
            if(orb.GetState() == SparkOrbState.Coming)
            {
                Progress(182);
            }
            else if(orb.GetState() == SparkOrbState.Attacking)
            {
                Progress(183);
            }
        }

        if(player.GetCharacterType() == CharacterType.Corrupted)
        {
            if(((Corrupted)player).IsCyrstalDSFromEye(eventData.DamageSource.GetId()))
            {
                Progress(196);
            }
        }
    }

    void OnPlayerParry(OnPlayerParry eventData)
    {
        // Counts parries toward 112; a deflect resets that counter.
        Progress(112);

        if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang)
        {
            // A boomerang parry ends the boomerang kill streak (162) and extends the boomerang
            // parry streak (163).
            Progress(161);

            ResetProgress(162);
            Progress(163);
        }
    }

    void OnPlayerActiveUsed(OnPlayerActiveUsed evenData)
    {
        // Cleared for the rest of the run; only OnRunStarted arms it again.
        beatGameNoActive = false;

        Progress(114);

        // Using an active breaks the clone kill streak (169) and the active damage source kill
        // streak (184).
        ResetProgress(169);
        ResetProgress(184);
    }

    void OnPlayerDash(OnPlayerDash evenData)
    {
        bossKillNoDash = false;
        survivalNoHitNoDash = false;
    }

    void OnSlasherCloneKill(OnSlasherCloneKill eventData)
    {
        Progress(169);
    }

    void OnSparkOrbitStarted(OnSparkOrbitStarted eventData)
    {
        // Starting an orbit restarts the attacking-orb kill count (183), which a hit also resets.
        ResetProgress(183);
    }

    void OnPlayerHit(OnPlayerHit eventData)
    {
        // A hit breaks every no-hit condition in progress: the current fight's and the current
        // survival room's.
        minibossKillNoHit = false;
        bossKillNoHit = false;
        survivalNoHitNoDash = false;

        ResetProgress(183);
    }

    void OnEnemyKnockedCollide(OnEnemyKnockedCollide eventData)
    {
        if(player.GetCharacterType() == CharacterType.Lightfist)
        {
            Progress(189);
        }
    }

    void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        // A deflect ruins no-deflect for the current world and the current fight, and restarts the
        // parry count (112).
        beatWorldNoDeflect = false;

        ResetProgress(112);
        minibossKillNoDeflect = false;
    }

    void OnWavesFinished(OnWavesFinished eventData)
    {
        if (eventData.Room.GetRoomType() == RoomType.Mutation)
        {
            Progress(117);
        }

        // Challenge 197 counts combat rooms cleared as a max-level Corrupted; breaking the
        // Corrupted shield restarts it.
        if (player.GetCharacterType() == CharacterType.Corrupted)
        {
            if (eventData.Room.IsCombatRoom())
            {
                if (((Corrupted)player).IsMaxLevel())
                {
                    Progress(197);
                }
            }
        }

        if(player.GetCharacterType() == CharacterType.Slasher)
        {
            if (eventData.Room.GetRoomType() == RoomType.Survival)
            {
                // Requires the survivalNoHitNoDash flag armed by OnRoomStarted for this survival
                // room to still be true.
                if (survivalNoHitNoDash) 
                {
                    Progress(170); 
                }
            }
        }
    }

    void OnCorruptedShieldBroken(OnCorruptedShieldBroken eventData)
    {
        ResetProgress(197);
    }
    #endregion

    #region Metrics
    void OnOoglesPet(OnOoglesPet eventData)
    {
        Progress(78);
    }

    /// <summary>
    /// Worlds other than the four listed progress none of 85 to 88, but the no-deflect,
    /// no-safe-point and no-cell-spend checks still run for them.
    /// </summary>
    void OnWorldFinished(OnWorldFinished eventData)
    {
        if(eventData.WorldFinished == World.Arrow)
        {
            Progress(85);
        }
        else if (eventData.WorldFinished == World.Poison)
        {
            Progress(86);
        }
        else if (eventData.WorldFinished == World.Laser)
        {
            Progress(87);
        }
        else if (eventData.WorldFinished == World.Nest)
        {
            Progress(88);
        }

        if (beatWorldNoDeflect)
        {
            Progress(96);
        }

        if(beatWorldNoSafePoint)
        {
            Progress(115);
        }

        if(beatWorldNoSpendCells)
        {
            Progress(116);
        }
    }

    void OnRewardItemBought(OnRewardItemBought eventData)
    {
        if (eventData.ShopUsed.IsHealthShop())
        {
            Progress(100);
        }

        // Every purchase counts toward 108, which OnRunStarted resets, so it measures purchases
        // within one run.
        Progress(108);
    }

    void OnCharacterUnlocked(OnCharacterUnlocked eventData)
    {
        // Checked only when a character unlock event arrives, so completing 0 to 4 by other means
        // does not progress 107 until the next character unlock.
        if(IsUnlocked(0) && IsUnlocked(1) && IsUnlocked(2) 
            && IsUnlocked(3) && IsUnlocked(4))
        {
            Progress(107);
        }
    }

    void OnWorldSelected(OnWorldSelected eventData)
    {
        beatWorldNoDeflect = true;
        beatWorldNoSafePoint = true;
        beatWorldNoSpendCells = true;
    }

    void OnCampHealerUsed(OnCampHealerUsed eventData)
    {
        beatWorldNoSafePoint = false;
    }

    void OnCellsSpent(OnCellsSpent eventData)
    {
        beatWorldNoSpendCells = false;
    }

    void OnEnemyAlteredStateApplied(OnEnemyAlteredStateApplied eventData)
    {
        // Progresses when one enemy carries at least the second data value of challenge 113 in
        // active altered states at once.
        if(eventData.Enemy.GetAlteredStates().GetNumActive() >= GetValue(113, 1))
        {
            Progress(113);
        }
    }

    void OnDeflectableEnemyKill(OnDeflectableEnemyKill eventData)
    {
        Progress(118);
    }

    void OnSkillEquipped(OnSkillEquipped eventData)
    {
        // Scans the mutation inventory after each equip. Any tier-3 item sets hasLvl3Family, and
        // any item whose family differs from the first item's clears isFamiliesMatching; families
        // A, A, B give false. An empty list skips the loop, and 104 still needs a full inventory.
        SkillInventory mutationInventory = dnaBoardManager.GetInventoryBasedOnType(SkillType.Mutation);

        bool hasLvl3Family = false;
        bool isFamiliesMatching = true;
        List<SkillObject> skillObjectList = mutationInventory.GetSkillObjectList();
        for (int i = 0; i < skillObjectList.Count; i++)
        {
            if(skillObjectList[i].tier == 3)
            {
                hasLvl3Family = true;
            }

            if(skillObjectList[0].skillSO.mutationFamily != skillObjectList[i].skillSO.mutationFamily)
            {
                isFamiliesMatching = false;
            }
        }

        if (mutationInventory.IsInventoyFull())
        {
            Progress(102);
            if (isFamiliesMatching) { Progress(104); }
        }
        if (hasLvl3Family) { Progress(105); }
    }

    void OnAttributeIncreased(OnAttributeIncreased eventData)
    {
        // Uses equality, so only the increase that lands exactly on the threshold level counts,
        // not later ones.
        if (eventData.CurrLvl == GetValue(109, 1))
        {
            Progress(109);
        }
    }

    void OnAlteredStateMaxBuff(OnAlteredStateMaxBuff eventData)
    {
        Progress(103);
    }

    void OnMaxResearchReached(OnMaxResearchReached eventData)
    {
        Progress(98);
    }

    void OnUpgradeUnlocked(OnUpgradeUnlocked eventData)
    {
        Progress(106);
    }

    void OnSurvivalBombDeflected(OnSurvivalBombDeflected eventData)
    {
        Progress(99);
    }
    #endregion

    void OnCorruptedBulletsAbsorbed(OnCorruptedBulletsAbsorbed eventData)
    {
        // The reset before adding makes 198 count a single absorption: with a target of 20,
        // absorbing 25 bullets at once gives 0 + 25 and completes, while two absorptions of 15
        // never do.
        ResetProgress(198);
        Progress(198, eventData.Bullets);
    }
}
