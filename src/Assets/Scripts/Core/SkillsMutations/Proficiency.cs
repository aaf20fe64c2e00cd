/*
 * Shared base for the proficiency components. Awake caches the event manager, pool manager, active
 * player and player root from the app and run singletons. InitData stores the SkillData whose
 * variables the subclasses read in Start.
 */
using UnityEngine;
using Dorradex.Managers;

public class Proficiency : MonoBehaviour
{
    protected PoolManager poolManager;
    protected Dorradex.Managers.EventManager eventManager;
    protected PlayerBehaviour player;
    protected Transform playerRoot;
    protected SkillData proficiencyData;


    private void Awake()
    {
        this.eventManager = AppController.Instance.GetEventManager();
        this.poolManager = RunManager.Instance.GetPoolManager();
        this.player = RunManager.Instance.GetActivePlayer();
        this.playerRoot = RunManager.Instance.GetPlayerRoot();
    }

    public void InitData(SkillData data)
    {
        proficiencyData = data;
    }
}
