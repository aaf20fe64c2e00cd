using UnityEngine;
using UnityEngine.UI;

public class UIOffset : MonoBehaviour
{
    private Image image;

    [SerializeField] private Vector2 velocity;

    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
    }

    void FixedUpdate()
    {
        // Each fixed step sets the offset to velocity as is.
        image.materialForRendering.SetTextureOffset("_MainTex", velocity);
    }
}
