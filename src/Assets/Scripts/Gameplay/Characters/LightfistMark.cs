/*
 * Tracks how many marks one enemy carries and shows that many icons under the enemy's particles
 * root.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightfistMark : MonoBehaviour
{
    private EnemyBehaviour enemy;

    private int currMarks;

    private const int MaxMarks = 3;
    
    [SerializeField] private GameObject markRoot;

    [SerializeField] private List<GameObject> marks;

    private void UpdateMarks()
    {
        for (int i = 0; i < marks.Count; i++)
        {
            marks[i].SetActive(i < currMarks);
        }
    }

    public void InitMarks(EnemyBehaviour enemy, int num)
    {
        currMarks = num;
        this.enemy = enemy;

        // Parenting to the enemy makes the icons follow it, and the root stops being a child of
        // this object, so OnDestroy destroys it explicitly.
        markRoot.transform.SetParent(enemy.GetParticlesRoot());
        markRoot.transform.localPosition = Vector3.zero;
        markRoot.transform.localScale = Vector3.one * 0.5f;

        UpdateMarks();
    }

    public void AddMarks(int num)
    {
        currMarks += num;

        // For example, 2 marks plus 3 gives 5, which is capped to 3.
        if (currMarks > MaxMarks)
        {
            currMarks = MaxMarks;
        }
        
        UpdateMarks();
    }

    public void BreakMarks(int marks)
    {
        // There is no lower bound here; the caller clamps the amount to the current count first.
        currMarks -= marks;
        
        UpdateMarks();
    }

    private void OnDestroy()
    {
        Destroy(markRoot);
    }

    public int GetCurrMarks()
    {
        return currMarks;
    }

    public EnemyBehaviour GetEnemy()
    {
        return enemy;
    }
}
