/*
 * Pins this UI element over a world object by projecting the owner's position plus offset through
 * the main camera each LateUpdate. It then converts that point into the parent canvas's local
 * space; nothing moves until SetOwner supplies a target.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    [SerializeField] private Vector2 offset;
    private GameObject target;
    private RectTransform canvasRect;


    private void Start()
    {
        canvasRect = transform.parent.GetComponent<RectTransform>();
    }

    private void LateUpdate()
    {
        if (target == null)
        {
            return;
        }
        Vector3 worldPosition = new Vector3(target.transform.position.x + offset.x, target.transform.position.y + offset.y, target.transform.position.z + offset.x);
        Vector2 screenPoint = Camera.main.WorldToScreenPoint(worldPosition);
        // The null camera argument is what an overlay canvas expects.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPoint, null, out Vector2 newPos);
        transform.localPosition = newPos;
    }

    public void SetOwner(GameObject newOwner)
    {
        target = newOwner;
    }
    public void SetOffset(Vector2 offset)
    {
        this.offset = offset;
    }

}
