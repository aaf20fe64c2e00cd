using UnityEngine;

public class AsyncAnimator : MonoBehaviour
{
    [SerializeField] string animationName;

    // Start is called before the first frame update
    void Start()
    {
        // A random normalized start time keeps copies of the same clip out of step.
        GetComponent<Animator>().Play(animationName, -1, Random.Range(0f, 1f));
    }
}
