using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.Utilities;

#if UNITY_EDITOR
using UnityEditor;
#endif

[DisplayStringFormat("{multiplier}*{stick}")]
public class CustomComposite : InputBindingComposite<Vector2>
{
    [InputControl(layout = "Axis")]
    public int multiplier;

    [InputControl(layout = "Vector2")]
    public int stick;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Initialize()
    {
        InputSystem.RegisterBindingComposite<CustomComposite>();
    }

    public override Vector2 ReadValue(ref InputBindingCompositeContext context)
    {
        // Get value of 'Stick' part binding.
        var stick = context.ReadValue<Vector2, Vector2MagnitudeComparer>(this.stick);

        // Get value of 'Multiplier' part binding as float.
        var multiplier = context.ReadValue<float>(this.multiplier);

        // Apply scale to stick value.
        return stick * (multiplier * scaleFactor);
    }

    

    public float scaleFactor = 1f;
}
