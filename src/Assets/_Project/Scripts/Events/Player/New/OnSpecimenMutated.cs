/*
 * Event with no data, published when a specimen mutates.
 */
using Dorradex.Managers;

public class OnSpecimenMutated : Event { }
