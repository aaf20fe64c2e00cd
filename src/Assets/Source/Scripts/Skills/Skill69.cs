/*
 * Spawns a healing bot under the player's particles root. Each time the waves finish, the player
 * heals a rounded, tier-scaled percent of base max health, but only while the bot is active.
 * RemoveAnyActiveRef destroys the bot.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill69 : Skill
{
    private int healthPerc;
    private int healthPercInc;


    private int currHealthPerc;
    private GameObject bot;

    [SerializeField]
    private GameObject healingBot;

    private void Start()
    {
        healthPerc = (int)skillData.variables[0];
        healthPercInc = (int)skillData.variables[1];

        bot = Instantiate(healingBot, player.GetParticlesRoot());
        bot.SetActive(true);

        eventManager.Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        // The heal depends on the bot's own active flag, so deactivating the bot stops it.
        if (bot.activeSelf)
        {
            player.Heal(Mathf.Round(player.GetBaseMaxHealth() * currHealthPerc * 0.01f), false);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // healthPerc 10, healthPercInc 5 and tier 2 give 15%, so 200 max health heals 30.
        currHealthPerc = healthPerc + (skillObject.tier - 1) * healthPercInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        Destroy(bot);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }
}
