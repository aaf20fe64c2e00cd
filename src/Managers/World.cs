/*
 * Enum of worlds; Arrow is an alias that shares Blood's value, zero.
 */
namespace Dorradex.Managers
{
    public enum World
    {
        Blood,
        Poison,
        Laser,
        Nest,
        None,
        Training,
        Final,
        BossRush,
        Dust,
        Arrow = Blood
    }
}
