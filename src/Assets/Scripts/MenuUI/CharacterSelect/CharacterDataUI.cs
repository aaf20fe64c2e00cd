/*
 * Fills a character-select panel with the chosen character's four abilities (main attack,
 * secondary attack, active skill and secondary skill). It takes the character data AppController
 * returns for the given type and gives each ability its title key, description key and icon
 * sprite. It then tints the four title texts with that character's color.
 */
using Dorradex.Managers;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterDataUI : MonoBehaviour
{
    [SerializeField] 
    private LocalizeTM mainAttackTitleText;
    [SerializeField] 
    private LocalizeTM mainAttackDescriptionText;
    [SerializeField] 
    private Image mainAttackIconImage;
    [SerializeField] 
    private LocalizeTM secondaryAttackTitleText;
    [SerializeField] 
    private LocalizeTM secondaryAttackDescriptionText;
    [SerializeField] 
    private Image secondaryAttackIconImage;
    [SerializeField] 
    private LocalizeTM activeSkillTitleText;
    [SerializeField] 
    private LocalizeTM activeSkillDescriptionText;
    [SerializeField] 
    private Image activeSkillIconImage;
    [SerializeField] 
    private LocalizeTM secondarySkillTitleText;
    [SerializeField] 
    private LocalizeTM secondarySkillDescriptionText;
    [SerializeField] 
    private Image secondarySkillIconImage;

    /// <summary>
    /// Every field is overwritten on each call, so calling it again for another type leaves nothing
    /// from the previous character. The data returned for the type must be non-null, since its
    /// fields are read straight away.
    /// </summary>
    public void SetDataBasedOnCharacter(CharacterType type)
    {
        var characterData = AppController.Instance.GetCharacterData(type);
        mainAttackTitleText.SetLocalizationKey(characterData.mainAttackTitleKey);
        mainAttackDescriptionText.SetLocalizationKey(characterData.mainAttackDescriptionKey);
        mainAttackIconImage.sprite = characterData.mainAttackIcon;
        secondaryAttackTitleText.SetLocalizationKey(characterData.secondaryAttackTitleKey);
        secondaryAttackDescriptionText.SetLocalizationKey(characterData.secondaryAttackDescriptionKey);
        secondaryAttackIconImage.sprite = characterData.secondaryAttackIcon;
        activeSkillTitleText.SetLocalizationKey(characterData.activeSkillTitleKey);
        activeSkillDescriptionText.SetLocalizationKey(characterData.activeSkillDescriptionKey);
        activeSkillIconImage.sprite = characterData.activeSkillIcon;
        secondarySkillTitleText.SetLocalizationKey(characterData.secondarySkillTitleKey);
        secondarySkillDescriptionText.SetLocalizationKey(characterData.secondarySkillDescriptionKey);
        secondarySkillIconImage.sprite = characterData.secondarySkillIcon;

        // The color is set on the TextMeshProUGUI found on the same GameObject as each title's
        // LocalizeTM. Each title object must carry one, or the assignment fails. Only titles are
        // tinted; descriptions keep their own color.
        mainAttackTitleText.GetComponent<TextMeshProUGUI>().color = characterData.characterColor;
        secondaryAttackTitleText.GetComponent<TextMeshProUGUI>().color = characterData.characterColor;
        activeSkillTitleText.GetComponent<TextMeshProUGUI>().color = characterData.characterColor;
        secondarySkillTitleText.GetComponent<TextMeshProUGUI>().color = characterData.characterColor;
    }
}
