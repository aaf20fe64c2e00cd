/*
 * Holds inspector references to a map node's visual parts. TreeMapNode reads and recolors them;
 * this class has no behavior of its own.
 */
using UnityEngine;
using MoreMountains.Feedbacks;

public class TreeMapNodeContent : MonoBehaviour
{
    public SpriteRenderer background;
    public SpriteRenderer icon;
    public SpriteRenderer border;
    public ParticleSystem selectedPS;

    public MMFeedbacks availableFeedback;
    public GameObject anomalyRoot;
    public Sprite invisibleIcon;
}
