/*
 * Event with no data, published when the player skips an attack.
 */
using Dorradex.Managers;

public class OnPlayerSkipAttack : Event { }
