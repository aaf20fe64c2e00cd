/*
 * Gives the player a chance to be healed by the amount of damage just taken, one second after a
 * hit. The chance rises with skill tier. A bot instance is attached to the player and is used as
 * the position the heal sound plays from. UpdateSkillStackValues sets the chance that the damage
 * handler rolls against.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

#pragma warning disable 1591

public class NeutralSkill73 : Skill
{
    [SerializeField] private AudioEntity audioEntity;
    [SerializeField] private GameObject healingBot;

    private int chance;
    private int chanceInc;
    private int currChance;
    private GameObject bot;


    private void Start()
    {
        chance = (int) skillData.variables[0];
        chanceInc = (int) skillData.variables[1];

        bot = Instantiate(healingBot, player.transform);
        eventManager.Subscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        Destroy(bot);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
    }

    private void OnPlayerDamageReceived(OnPlayerDamageReceived eventData)
    {
        // With integer arguments, Random.Range returns 0 to 99, so currChance works as a
        // percentage. A value of 100 or more heals on every hit.
        if (Random.Range(0, 100) < currChance)
            StartCoroutine(Heal(eventData.DamageReceived));
    }

    private IEnumerator Heal(float healing)
    {
        yield return new WaitForSeconds(1f);

        // Skips the heal if the player died during the one-second wait.
        if (player.GetCurrentHealth() > 0)
        {
            audioEntity.Play("heal", bot.transform.position);
            player.Heal(healing, false);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Example: chance 10, chanceInc 5, tier 3 gives 10 + 2 * 5 = 20 percent.
        currChance = chance + (skillObject.tier - 1) * chanceInc;
    }
}
