/*
 * Event with no data, published to tell listeners that settings changed.
 */
using Dorradex.Managers;

public class OnSettingsChanged : Event
{

}
