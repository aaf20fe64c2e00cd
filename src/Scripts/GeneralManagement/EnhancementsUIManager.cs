/*
 * Fills the DNA board screen and its info pop-up. Init blanks every slot in the three blocks, then
 * walks the equipped upgrade ids in order and places each one in the next free slot of the block
 * matching its type. ShowInfoPopUp and HideInfoPopUp only change the pop-up's alpha and fill its
 * localized name and description.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;
using Localization;

public class EnhancementsUIManager : MonoBehaviour
{
    [SerializeField] private UpgradesLibrary upgradesLibrary;

    [SerializeField] private EnhancementDnaBoardSlot[] damageBlock;

    [SerializeField] private EnhancementDnaBoardSlot[] defenseBlock;

    [SerializeField] private EnhancementDnaBoardSlot[] utilityBlock;

    [SerializeField] private CanvasGroup popUpCanvas;

    [SerializeField] private LocalizeTM name;
    [SerializeField] private LocalizeTM desc;

    public void Init()
    {
        List<int> indexes = AppController.Instance.GetProgressionManager().GetDnaUpgrades().GetEquippedUpgrades();

        int damageIndex = 0;
        int defenseIndex = 0;
        int utilityIndex = 0;

        foreach (EnhancementDnaBoardSlot slot in damageBlock)
        {
            slot.InitializeSlot();
            
        }
        foreach (EnhancementDnaBoardSlot slot in defenseBlock)
        {
            slot.InitializeSlot();
            
        }
        foreach (EnhancementDnaBoardSlot slot in utilityBlock)
        {
            slot.InitializeSlot();
            
        }

        // Each block needs at least as many slots as there are equipped upgrades of its type,
        // because the running index for that block grows by one per placed upgrade and is not
        // bounds-checked. A type matched by no case is skipped.
        for (int i = 0; i < indexes.Count; i++)
        {
            EnhancementItem enhancement = upgradesLibrary.ReturnEnhancementBasedOnId(indexes[i]);

            switch (enhancement.type)
            {


                case EnhancemenType.Offensive:
                    damageBlock[damageIndex].CreateEnhancement(enhancement);
                    damageIndex++;
                    break;
                case EnhancemenType.Deffensive:
                    defenseBlock[defenseIndex].CreateEnhancement(enhancement);
                    defenseIndex++;
                    break;
                case EnhancemenType.Utility:
                    utilityBlock[utilityIndex].CreateEnhancement(enhancement);
                    utilityIndex++;
                    break;

            }
        }
    }

    public void ShowInfoPopUp(EnhancementItem enhancement)
    {
        popUpCanvas.alpha = 1;
        name.SetLocalizationKey("upgrade_" + enhancement.id.ToString() + "_name");
        desc.SetLocalizationKey("upgrade_" + enhancement.id.ToString() + "_desc");

        DnaUpgrades dna = AppController.Instance.GetProgressionManager().GetDnaUpgrades();

        // Placeholders "<0>", "<1>" and so on in the description are replaced by the upgrade's
        // values; for example, values [15, 3] turn "<0>" into 15 and "<1>" into 3.
        for (int i = 0; i < dna.GetValuesList(enhancement.id).Count; i++)
        {
            string repId = "<" + i.ToString() + ">";
            string val = dna.GetValue(enhancement.id, i).ToString();
            desc.ReplaceText(repId, val);
        }
    }
    public void HideInfoPopUp()
    {
        popUpCanvas.alpha = 0;
    }
}
