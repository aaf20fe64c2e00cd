/*
 * Event carrying the selected world; its constructor logs a fixed "World Selected!" message.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnWorldSelected : Dorradex.Managers.Event
{
    public World WorldSelected;

    public OnWorldSelected(World worldSelected)
    {
        WorldSelected = worldSelected;
        Debug.Log("World Selected!");
    }
}
