/*
 * Clears the binding overrides in every action map of the asset. Each KeyBinder then reinitializes
 * its key and saves it. The overrides are cleared first, so the binders read back default bindings
 * before saving.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ResetAllBindings : MonoBehaviour
{
    [SerializeField] private InputActionAsset inputActions;
    [SerializeField] private List<KeyBinder> keyBinders;
    public void ResetBindings()
    {
        foreach (UnityEngine.InputSystem.InputActionMap actionMap in inputActions.actionMaps)
            actionMap.RemoveAllBindingOverrides();

        for (int i = 0; i < keyBinders.Count; i++)
        {
            keyBinders[i].InitRebindKey();
            keyBinders[i].SaveRebind();
        }
    }
}
