using UnityEngine;

/// <summary>
/// Component holding one Effect value for the object it sits on.
/// </summary>
public class AlteredStateInfo : MonoBehaviour
{
    public Effect effect;
}
