/*
 * Holds one inventory slot's quest item type, image and localized title, and shows or hides the
 * slot through alpha and LayoutElement.ignoreLayout.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventorySlot : MonoBehaviour
{
    private Dorradex.Managers.QuestItemType item;

    [SerializeField] private Image image;
    [SerializeField] private Localization.LocalizeTM title;

    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private LayoutElement layoutElement;

    public Dorradex.Managers.QuestItemType GetItem()
    {
        return item;
    }

    public void SetId(Dorradex.Managers.QuestItemType newItem)
    {
        item = newItem;
    }

    public Image GetImage()
    {
        return image;
    }

    public Localization.LocalizeTM GetTitle()
    {
        return title;
    }

    public CanvasGroup GetCanvasGroup()
    {
        return canvasGroup;
    }

    public void CreateItem(Dorradex.Managers.QuestItemType itemType, string nameKey, Sprite itemImage)
    {
        item = itemType;
        canvasGroup.alpha = 1;
        layoutElement.ignoreLayout = false;
        image.sprite = itemImage;
        title.SetLocalizationKey(nameKey);
    }

    /// <summary>
    /// Only hides the slot: item, sprite and title keep their old values, so GetItem still returns
    /// the removed type until CreateItem or SetId replaces it.
    /// </summary>
    public void RemoveItem()
    {
        canvasGroup.alpha = 0;
        layoutElement.ignoreLayout = true;
    }
}
