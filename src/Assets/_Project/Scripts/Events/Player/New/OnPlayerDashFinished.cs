/*
 * Event with no data, published when a player dash finishes.
 */
using Dorradex.Managers;

public class OnPlayerDashFinished : Event { }
