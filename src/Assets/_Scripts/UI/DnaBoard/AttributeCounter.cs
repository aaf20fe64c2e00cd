/*
 * Shows one attribute's level and bonus percentage, for example level 3 and bonus 15 as "3" and "+
 * 15%". By default it also plays a sound and restarts the Place animation.
 */
using TMPro;
using UnityEngine;

public class AttributeCounter : MonoBehaviour
{
    [SerializeField] private Animator anim;
    [SerializeField] private AudioEntity audioEntity;
    [SerializeField] private TextMeshProUGUI level;
    [SerializeField] private TextMeshProUGUI bonus;

    public void UpdateAttribute(int level, int bonus, bool playAnim = true)
    {
        this.level.text = level.ToString();
        this.bonus.text = "+ " + bonus.ToString() + "%";
        if (playAnim)
        {
            PlayAnimation();
        }
    }

    public void PlayAnimation()
    {
        audioEntity.Play("updateAttribute");
        // Layer -1 and normalized time 0 restart the state from its beginning even if it is
        // already playing.
        anim.Play("Place", -1, 0);
    }
}
