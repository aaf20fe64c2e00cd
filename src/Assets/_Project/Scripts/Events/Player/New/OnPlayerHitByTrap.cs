/*
 * Event with no data, published when the player is hit by a trap.
 */
using Dorradex.Managers;
public class OnPlayerHitByTrap : Event { }
