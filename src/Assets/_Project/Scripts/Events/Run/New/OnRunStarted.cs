/*
 * Event with no data, published when a run starts.
 */
using Dorradex.Managers;

public class OnRunStarted : Event { }
