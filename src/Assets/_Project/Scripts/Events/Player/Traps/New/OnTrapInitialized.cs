/*
 * Event carrying the trap behaviour that has just been initialized.
 */
using Dorradex.Managers;

public class OnTrapInitialized : Event
{
    public TrapBehaviour Trap;

    public OnTrapInitialized(TrapBehaviour trap)
    {
        Trap = trap;
    }
}
