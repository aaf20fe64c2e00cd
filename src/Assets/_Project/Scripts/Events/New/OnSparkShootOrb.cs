/*
 * Event carrying the orb that was shot, as a Spark shoot event.
 */
using Dorradex.Managers;

public class OnSparkShootOrb : Event
{
    public OrbBehaviour Orb;

    public OnSparkShootOrb(OrbBehaviour orb)
    {
        Orb = orb;
    }
}
