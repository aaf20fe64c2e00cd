/// <summary>
/// Area behaviour whose tickTime is forced to 0 after base Awake.
/// </summary>
public class PoisonTrap : AreaBehaviour
{
    protected override void Awake()
    {
        base.Awake();
        this.tickTime = 0;
    }

}
