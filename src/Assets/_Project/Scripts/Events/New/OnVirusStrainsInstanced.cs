/*
 * Event with no data, published once virus strains have been instanced.
 */
using Dorradex.Managers;

public class OnVirusStrainsInstanced : Event { }
