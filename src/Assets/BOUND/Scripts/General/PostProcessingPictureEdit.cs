using UnityEngine;

/// <summary>
/// A MonoBehaviour that adds no fields or behaviour of its own.
/// </summary>
public class PostProcessingPictureEdit : MonoBehaviour
{
}
