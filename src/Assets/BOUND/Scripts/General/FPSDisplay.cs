/*
 * DevKeys holds only state: toggles, a cached array of every KeyCode value, a skill type, and
 * serialized references for reward and picture-mode UI. It has no methods, so it does nothing on
 * its own.
 */
using UnityEngine;

public class DevKeys : MonoBehaviour
{
    private bool pictureModeOn;
    private int language;
    private bool godMode;
    private readonly System.Array keyCodes = System.Enum.GetValues(typeof(KeyCode));
    [SerializeField] private bool activate;
    private SkillType skillType = SkillType.None;
    [Header("REWARDS")]
    [SerializeField] private TMPro.TMP_Dropdown dropdown;
    [SerializeField] private GameObject health;
    [SerializeField] private GameObject dna;
    [SerializeField] private GameObject cells;
    [SerializeField] private GameObject virus;

    [Header("PICTURE MODE")]
    [SerializeField] private CanvasGroup pictureModeCanvas;
    [SerializeField] private PostProcessingPictureEdit postProcessingPictureEdit;
}
