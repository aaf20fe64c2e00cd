/*
 * While present, forces the DNA board mutation selection to offer a single option, and turns that
 * off on destroy.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain08 : VirusStrain
{
    private void Start()
    {
        RunManager.Instance.GetDnaBoardManager().GetDnaBoardUIManager().GetMutationSelection().SetForceOneOption(true);
    }

    private void OnDestroy()
    {
        RunManager.Instance.GetDnaBoardManager().GetDnaBoardUIManager().GetMutationSelection().SetForceOneOption(false);
    }
}
