/*
 * Event carrying the orb that was grabbed, as a Spark grab event.
 */
using Dorradex.Managers;

public class OnSparkGrabOrb : Event
{
    public OrbBehaviour Orb;

    public OnSparkGrabOrb(OrbBehaviour orb)
    {
        Orb = orb;
    }
}
