/*
 * Event with no data, published when a trait is activated.
 */
using Dorradex.Managers;


public class OnTraitActivated : Event { }
