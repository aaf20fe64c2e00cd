/*
 * Places an egg at the given position, waits 3.8 seconds, then activates its cobweb area for 3
 * seconds before disabling both. The marker is scaled to twice range on every axis.
 */
using UnityEngine;
using System.Collections;

public class CobwebEggBehaviour : DamageSource
{
    [SerializeField] [Header ("COBWEB EGG")]
    private AreaBehaviour cobwebArea;
    [SerializeField]
    private ParticleSystem markerPS;

    public void InitializeEgg(Vector3 position, float range)
    {
        transform.position = position;
        cobwebArea.SetSize(range);
        markerPS.transform.localScale = Vector3.one * range * 2;

        StartCoroutine(EggExplode());
    }

    private IEnumerator EggExplode()
    {
        yield return new WaitForSeconds(3.8f);
        cobwebArea.gameObject.SetActive(true);
        yield return new WaitForSeconds(3f);
        cobwebArea.Disable();
        Disable();
    }
}
