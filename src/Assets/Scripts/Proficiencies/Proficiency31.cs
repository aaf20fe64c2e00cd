/// <summary>
/// When breaking a Lightfist mark leaves an enemy with no marks, deals extra forced damage equal to
/// a percentage of the mark damage.
/// </summary>
public class Proficiency31 : Proficiency
{
    private int damageIncPerc;

    private void Start()
    {
        damageIncPerc = (int)proficiencyData.variables[0];

        eventManager.Subscribe<OnLightfistMarkBreak>(OnLightfistMarkBreak);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnLightfistMarkBreak>(OnLightfistMarkBreak);
    }

    private void OnLightfistMarkBreak(OnLightfistMarkBreak eventData)
    {
        if (eventData.MarksLeft == 0)
        {
            // Example: mark damage 40 at 50 gives 40 * 50 * 0.01 = 20.
            eventData.Enemy.ForceReceiveDamage(((Lightfist)player).GetMarkDamage() * damageIncPerc * 0.01f, MutationFamily.Support);
        }
    }

}
