/*
 * Runs an endless hazard cycle over a set of cells. On enable, all cell colliders are switched
 * off. Each cycle shuffles the cells, plays the child 0 effect on the first maxActiveTraps cells
 * and waits 2 seconds. It then enables their colliders and plays the child 1 effect, waits 5
 * seconds, disables those colliders and starts over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MatrixTrap : MonoBehaviour
{

    public int maxActiveTraps = 2;
    public List<GameObject> trapCells;


    void OnEnable()
    {
        EnableTraps();
    }

    void EnableTraps()
    {
        StartCoroutine(StartTrap());
        for (int i = 0; i < trapCells.Count; i++)
        {
            trapCells[i].GetComponent<BoxCollider>().enabled = false;
        }
    }


    IEnumerator StartTrap()
    {
        trapCells.Shuffle();

        for (int i = 0; i < maxActiveTraps; i++)
        {
            trapCells[i].transform.GetChild(0).GetComponent<ParticleSystem>().Play();
        }

        yield return new WaitForSeconds(2);

        for (int i = 0; i < maxActiveTraps; i++)
        {
            trapCells[i].GetComponent<BoxCollider>().enabled = true;
            trapCells[i].transform.GetChild(1).GetComponent<ParticleSystem>().Play();
        }

        yield return new WaitForSeconds(5);

        for (int i=0; i < maxActiveTraps; i++)
        {
            trapCells[i].GetComponent<BoxCollider>().enabled = false;
        }

        // Each cycle starts a fresh coroutine, so the next shuffle picks a new set of active
        // cells.
        StartCoroutine(StartTrap());
    }
}
