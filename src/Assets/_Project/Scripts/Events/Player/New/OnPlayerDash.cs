/*
 * Event with no data, published when the player dashes.
 */
using Dorradex.Managers;

public class OnPlayerDash : Event { }
