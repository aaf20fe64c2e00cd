/*
 * Base class for virus strain behaviours. Awake caches the event and pool managers, the active
 * player and the player root. InitData supplies the SkillData whose variables subclasses read in
 * Start, so InitData must run before Start.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain : MonoBehaviour
{
    protected PoolManager poolManager;
    protected EventManager eventManager;
    protected PlayerBehaviour player;
    protected Transform playerRoot;
    protected SkillData virusData;

    private void Awake()
    {
        eventManager = AppController.Instance.GetEventManager();
        poolManager = RunManager.Instance.GetPoolManager();
        player = RunManager.Instance.GetActivePlayer();
        playerRoot = RunManager.Instance.GetPlayerRoot();
    }

    public void InitData(SkillData data)
    {
        virusData = data;
    }

    public int GetId()
    {
        return virusData.id;
    }

    /// <summary>
    /// Empty by default; subclasses override it to apply their effect at load time.
    /// </summary>
    public virtual void Load() { }
}
