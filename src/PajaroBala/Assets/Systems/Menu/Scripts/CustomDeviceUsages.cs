/*
 * At load, registers a layout override that adds Player1 and Player2 as common usages of Gamepad.
 * The component tags the gamepad at gamepadIndex with usageTag when enabled and removes the tag
 * when disabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public static class InitCustomDeviceUsages
{
    static InitCustomDeviceUsages()
    {
        Initialize();
    }

    [RuntimeInitializeOnLoadMethod]
    static void Initialize()
    {
        InputSystem.RegisterLayoutOverride(@"
            {
                ""name"" : ""GamepadPlayerUsageTags"",
                ""extend"" : ""Gamepad"",
                ""commonUsages"" : [
                    ""Player1"", ""Player2""
                ]
            }
        ");
    }
}

public class CustomDeviceUsages : MonoBehaviour
{
    public int gamepadIndex;
    public string usageTag;
    private Gamepad m_Gamepad;

    protected void OnEnable()
    {
        // An out-of-range index leaves m_Gamepad null, so OnDisable skips the removal.
        if (gamepadIndex >= 0)
        {
            if (gamepadIndex < Gamepad.all.Count)
            {
                m_Gamepad = Gamepad.all[gamepadIndex];
                InputSystem.AddDeviceUsage(m_Gamepad, usageTag);

            }
        }
    }

    protected void OnDisable()
    {
        // The added check skips the removal for a gamepad that is no longer in the input system.
        if (m_Gamepad != null && m_Gamepad.added)
        {
            InputSystem.RemoveDeviceUsage(m_Gamepad, usageTag);
        }
        m_Gamepad = null;
    }
}
