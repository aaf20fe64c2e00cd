/*
 * Base class for skills attached to the player during a run. Awake caches shared managers and
 * subscribes to game-state events, each forwarded to a virtual hook that subclasses override. Room
 * start starts the skill, room finish stops it, waves finishing stops the essence then the skill,
 * and room unload stops the essence. Unpause and table load refresh stack values, and the player's
 * active use triggers the essence. InitData must be called before the getters, and DestroySkill is
 * the teardown path that lets a subclass undo its stat changes before the object goes.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class Skill : MonoBehaviour
{
    protected PoolManager poolManager;

    protected SoundtrackManager soundTrackManger;
    protected EventManager eventManager;

    protected WaveManager waveManager;
    protected PlayerBehaviour player;
    protected Transform playerRoot;

    protected GeneralLibrary generalLibrary;
    protected SkillData skillData;

    protected SkillObject skillObject;
    private void Awake()
    {
        soundTrackManger = AppController.Instance.GetSoundtrackManager();
        eventManager = AppController.Instance.GetEventManager();

        poolManager = RunManager.Instance.GetPoolManager();
        player = RunManager.Instance.GetActivePlayer();
        generalLibrary = AppController.Instance.GetStatsManager().GetGeneralLibrary();
        playerRoot = RunManager.Instance.GetPlayerRoot();

        // Outside a world there is no wave manager yet. OnWorldLoaded fills it in later, and
        // FindCloseEnemies returns an empty list until then.
        if(WorldManager.Instance != null)
        {
            waveManager = WorldManager.Instance.GetWaveManager();
        }

        
        eventManager.Subscribe<OnGameUnpaused>(this.OnGameUnpaused);
        eventManager.Subscribe<OnWorldLoaded>(this.OnWorldLoaded);
        eventManager.Subscribe<OnRoomStarted>(this.OnRoomStarted);
        eventManager.Subscribe<OnRoomFinished>(this.OnRoomFinished);
        eventManager.Subscribe<OnWavesFinished>(this.OnWavesFinished);
        eventManager.Subscribe<OnTableLoaded>(this.OnTableLoaded);
        eventManager.Subscribe<OnPlayerActiveUsed>(this.OnPlayerActiveUsed);
        eventManager.Subscribe<OnRoomUnloaded>(this.OnRoomUnloaded);
    }

    /// <summary>
    /// Subclasses that override this must call the base so that the eight subscriptions made in
    /// Awake are removed.
    /// </summary>
    protected virtual void OnDestroy()
    {
        eventManager.Unsubscribe<OnGameUnpaused>(this.OnGameUnpaused);
        eventManager.Unsubscribe<OnWorldLoaded>(this.OnWorldLoaded);
        eventManager.Unsubscribe<OnRoomStarted>(this.OnRoomStarted);
        eventManager.Unsubscribe<OnRoomFinished>(this.OnRoomFinished);
        eventManager.Unsubscribe<OnWavesFinished>(this.OnWavesFinished);
        eventManager.Unsubscribe<OnTableLoaded>(this.OnTableLoaded);
        eventManager.Unsubscribe<OnPlayerActiveUsed>(this.OnPlayerActiveUsed);
        eventManager.Unsubscribe<OnRoomUnloaded>(this.OnRoomUnloaded);
    }

    /// <summary>
    /// Keeps the skill object and pulls its stats data out, so GetStatsData does not need the
    /// object.
    /// </summary>
    public void InitData(SkillObject skillObject)
    {
        this.skillObject = skillObject;
        skillData = skillObject.skillData;
    }

    protected List<EnemyBehaviour> FindCloseEnemies(Vector3 position, float range)
    {
        List<EnemyBehaviour> closeEnemies = new List<EnemyBehaviour>();

        if(waveManager != null)
        {
            closeEnemies = waveManager.GetClosestEnemies(position, range);
        }

        return closeEnemies;
    }

    /// <summary>
    /// Coroutines are stopped first so none run during removal; RemoveAnyActiveRef then lets the
    /// subclass reverse what it changed before the GameObject is destroyed.
    /// </summary>
    public void DestroySkill()
    {
        StopAllCoroutines();
        RemoveAnyActiveRef();
        Destroy(gameObject);
    }

    protected virtual void RemoveAnyActiveRef()
    {

    }
    #region Game State Events
    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        waveManager = WorldManager.Instance.GetWaveManager();
    }

    private void OnRoomStarted(OnRoomStarted eventData)
    {
        StartSkill();
    }

    private void OnRoomFinished(OnRoomFinished eventData)
    {
        StopSkill();
    }

    /// <summary>
    /// Essence is stopped before the skill here, while OnRoomFinished only stops the skill.
    /// </summary>
    private void OnWavesFinished(OnWavesFinished eventData)
    {
        StopEssence();
        StopSkill();
    }

    private void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        StopEssence();
    }

    private void OnGameUnpaused(OnGameUnpaused eventData)
    {
        UpdateSkillStackValues();
    }

    private void OnTableLoaded(OnTableLoaded eventData)
    {
        UpdateSkillStackValues();
    }

    private void OnPlayerActiveUsed(OnPlayerActiveUsed eventData)
    {
        UseEssence();
    }
    #endregion

    #region Virtual functions
    protected virtual void StartSkill()
    {
    }

    protected virtual void StopSkill()
    {
    }
    public virtual void UpdateSkillStackValues()
    {
    }

    protected virtual void UseEssence()
    {
    }
    protected virtual void StopEssence()
    {
    }

    #endregion
    #region Getters
    public SkillObject GetSkillObject()
    {
        return skillObject;
    }

    /// <summary>
    /// These read from the SkillObject passed to InitData and throw a NullReferenceException if it
    /// was never set.
    /// </summary>
    public int GetId()
    {
        return skillObject.skillSO.id;
    }

    public SkillType GetSkillType()
    {
        return skillObject.skillSO.type;
    }

    public MutationFamily GetMutationFamily()
    {
        return skillObject.skillSO.mutationFamily;
    }
    public SkillData GetStatsData()
    {
        return skillData;
    }
    #endregion
}
