/*
 * Event with no data, published when the player deflects.
 */
using Dorradex.Managers;

public class OnPlayerDeflect : Event { }
