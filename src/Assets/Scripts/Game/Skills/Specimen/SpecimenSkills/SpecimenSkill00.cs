/*
 * Grows an Eradicator boomerang each time it is parried, by sizeIncPerc percent of the base
 * boomerang size for each combo step, up to maxCombo steps. Grabbing the boomerang sets it back to
 * base size. The explicit cast in Start throws if the player is not an Eradicator.
 */
using Dorradex.Managers;

#pragma warning disable 1591

public class SpecimenSkill00 : Skill
{
    private int sizeIncPerc;
    private int maxCombo;

    private Eradicator eradicator;
    private float initSize;


    private void Start()
    {
        sizeIncPerc = (int)skillData.variables[0];
        maxCombo = (int)skillData.variables[1];

        eradicator = (Eradicator)player;

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnGrabBoomerang>(OnGrabBoomerang);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnGrabBoomerang>(OnGrabBoomerang);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang)
        {
            // The base size is re-read on every parry, so it always starts from the current stats
            // rather than the boomerang's grown size.
            initSize = eradicator.GetBoomerangStats().size;

            var ds = eventData.DamageSource as BoomerangBehaviour;
            var combo = (float)ds.GetCurrCombo();

            if (combo > maxCombo)
                combo = maxCombo;

            // Example: base 1, 10 percent, combo 7 with maxCombo 5 gives 1 + 1 * 10 * 5 * 0.01 =
            // 1.5.
            ds.SetSize(initSize + initSize * sizeIncPerc * combo * 0.01f);
        }
    }

    private void OnGrabBoomerang(OnGrabBoomerang eventData)
    {
        initSize = eradicator.GetBoomerangStats().size;

        // The zero multiplier leaves exactly initSize, the base size.
        eventData.Boomerang.SetSize(initSize + initSize * sizeIncPerc * 0 * 0.01f);
    }
}
