/// <summary>
/// Rewards repeated fist hits on the same enemy. Each consecutive fist hit on one enemy deals extra
/// forced damage equal to a stacking, capped percentage of the hit's damage, and switching to
/// another target resets the stack.
/// </summary>
public class Proficiency28 : Proficiency
{
    private int damageIncPerc;
    private int cap;
    private EnemyBehaviour lastEnemyHit;
    private int currDamageInc;

    private void Start()
    {
        damageIncPerc = (int)proficiencyData.variables[0];
        cap = (int)proficiencyData.variables[1];

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Fist)
        {
            if (eventData.Enemy == lastEnemyHit)
            {
                currDamageInc += damageIncPerc;
                if (currDamageInc > cap) currDamageInc = cap;
                // Example with 10 per hit and a cap of 25: the first hit deals no extra damage,
                // the second deals 10% extra, the third 20%, and the fourth and later 25%.
                eventData.Enemy.ForceReceiveDamage(eventData.DamageSource.GetDamage(false) * currDamageInc * 0.01f, MutationFamily.Damage);
            }
            else currDamageInc = 0;

            lastEnemyHit = eventData.Enemy;
        }
    }

}
