/*
 * Applies colour-blindness filters through the Channel Mixer override of the Volume on the same
 * GameObject. Awake finds that override and fills a table of nine presets, each holding three rows
 * of mixer weights. UpdateCurrentPreset then copies the chosen preset's weights into the mixer's
 * nine channels. Awake must run before UpdateCurrentPreset, because the table and the mixer
 * reference are only set there.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;

public class ColorblindVolume : MonoBehaviour
{
    Volume volume;
    ChannelMixer channelMixer;

    /// <summary>
    /// Holds one 3x3 mixing matrix: r, g and b are the output rows, and each vector's x, y and z
    /// are the weights taken from the red, green and blue inputs, on a scale where 100 passes a
    /// channel through unchanged.
    /// </summary>
    private struct ColorBlindPreset
    {
        public Vector3 r;
        public Vector3 g;
        public Vector3 b;

        public void Set(Vector3 r, Vector3 g, Vector3 b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }
    ColorBlindPreset[] colorblindPresets;

    private void Awake()
    {
        volume = gameObject.GetComponent<Volume>();
        // If the profile has no Channel Mixer, TryGet returns false and channelMixer stays null,
        // so UpdateCurrentPreset has nothing to write to.
        volume.profile.TryGet<ChannelMixer>(out channelMixer);
        CreatePresets();
    }

    private void CreatePresets()
    {
        // The position in this array is the presetId accepted by UpdateCurrentPreset, so
        // reordering entries changes what each id selects; an id outside 0 to 8 throws
        // IndexOutOfRangeException.
        colorblindPresets = new ColorBlindPreset[9];
        
        //NORMAL
        colorblindPresets[0].Set(new Vector3(100f, 0f, 0f),
                              new Vector3(0f, 100f, 0f),
                              new Vector3(0f, 0f, 100f));

        //PROTANOPIA
        colorblindPresets[1].Set(new Vector3(56.667f, 43.333f, 0f),
                              new Vector3(55.833f, 44.167f, 0f),
                              new Vector3(0f, 24.167f, 75.833f));

        //PROTANOMALY
        colorblindPresets[2].Set(new Vector3(81.667f, 18.333f, 0f),
                              new Vector3(33.333f, 66.667f, 0f),
                              new Vector3(0f, 12.5f, 87.5f));

        //DEUTERANOPIA
        colorblindPresets[3].Set(new Vector3(62.5f, 37.5f, 0f),
                              new Vector3(70f, 30f, 0f),
                              new Vector3(0f, 30f, 70f));

        //DEUTERANOMALY
        colorblindPresets[4].Set(new Vector3(80f, 20f, 0f),
                              new Vector3(25.833f, 74.167f, 0f),
                              new Vector3(0f, 14.167f, 85.833f));

        //TRITONOMALY
        colorblindPresets[5].Set(new Vector3(95f, 5f, 0f),
                              new Vector3(0f, 43.333f, 56.667f),
                              new Vector3(0f, 47.5f, 52.5f));

        //TRITONOPIA
        colorblindPresets[6].Set(new Vector3(96.667f, 3.333f, 0f),
                              new Vector3(0f, 73.333f, 26.667f),
                              new Vector3(0f, 18.333f, 81.667f));

        //ACHROMATOMALY
        colorblindPresets[7].Set(new Vector3(29.9f, 58.7f, 11.4f),
                              new Vector3(29.9f, 58.7f, 11.4f),
                              new Vector3(29.9f, 58.7f, 11.4f));

        //ACHROMATOPSIA
        colorblindPresets[8].Set(new Vector3(61.8f, 32f, 6.2f),
                              new Vector3(16.3f, 77.5f, 6.2f),
                              new Vector3(16.3f, 32f, 51.6f));

    }

    /// <summary>
    /// Override sets each value and marks it as overridden, so the profile's own settings stop
    /// applying to these nine parameters. For example, presetId 0 writes 100 on the diagonal and 0
    /// elsewhere, which leaves colours unchanged.
    /// </summary>
    public void UpdateCurrentPreset(int presetId)
    {
        ColorBlindPreset preset = colorblindPresets[presetId];

        channelMixer.redOutRedIn.Override(preset.r.x);
        channelMixer.redOutGreenIn.Override(preset.r.y);
        channelMixer.redOutBlueIn.Override(preset.r.z);

        channelMixer.greenOutRedIn.Override(preset.g.x);
        channelMixer.greenOutGreenIn.Override(preset.g.y);
        channelMixer.greenOutBlueIn.Override(preset.g.z);

        channelMixer.blueOutRedIn.Override(preset.b.x);
        channelMixer.blueOutGreenIn.Override(preset.b.y);
        channelMixer.blueOutBlueIn.Override(preset.b.z);
    }
}
