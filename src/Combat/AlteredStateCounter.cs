/*
 * Displays a count for one effect as "amount / 6". The panel is dimmed to alpha 0.3 when the count
 * is zero and fully opaque otherwise. The info pop-up gets half the count, truncated, so a count
 * of 5 passes 2. Initialize draws the stored amount, which is 0 until UpdateCounter is called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlteredStateCounter : MonoBehaviour
{
    [SerializeField] private Effect alteredState;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private TextMeshProUGUI amountText;
    [SerializeField] private AlteredStateCounterPopUp infoPopUp;
    private int amount;

    public void Initialize()
    {
        UpdateViusalData();
    }

    public void UpdateCounter(int amount)
    {
        this.amount = amount;
        UpdateViusalData();
    }

    private void UpdateViusalData()
    {
        if (amount != 0)
        {
            canvasGroup.alpha = 1;
        }
        else
        {
            canvasGroup.alpha = 0.3f;
        }

        amountText.text = amount.ToString() + "<color=#FFFF> / 6";
    }

    public void ShowPopUp()
    {
        infoPopUp.ShowAlteredStateCounterInformation(alteredState, (int)(amount * 0.5f), transform.position);
    }

    public void HidePopUp()
    {
        infoPopUp.HideAlteredStateCounterInformation();
    }

    public Effect AlteredState
    {
        get { return alteredState; }
    }
}
