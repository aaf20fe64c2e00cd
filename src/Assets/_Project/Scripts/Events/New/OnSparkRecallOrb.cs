/*
 * Event carrying the orb that was recalled, as a Spark recall event.
 */
using Dorradex.Managers;

public class OnSparkRecallOrb : Event
{
    public OrbBehaviour Orb;

    public OnSparkRecallOrb(OrbBehaviour orb)
    {
        Orb = orb;
    }
}
