/*
 * Skill definition asset, created from the editor's Create menu, that holds an id, classification
 * enums, a localization key pattern, an icon and a prefab. Two helpers map that classification to
 * a display color. Both helpers use the same colors for the Damage, Support and Deflect families,
 * so a skill's color and its damage type's color match.
 */
using Dorradex.Managers;
using UnityEngine;

[CreateAssetMenu(fileName = "NewSkill", menuName = "Deflector/Skill", order = 2)]
public class SkillSO : ScriptableObject
{
    public int id;
    public SkillType type = SkillType.None;
    public CharacterType character = CharacterType.None;
    public MutationFamily mutationFamily = MutationFamily.None;
    public Dorradex.Managers.World essenceFamily = Dorradex.Managers.World.None;
    public MutationFamily damageType = MutationFamily.None;
    public string localizationKeyPattern;
    public Sprite icon;
    public GameObject prefab;



    /// <summary>
    /// Type is checked before mutation family, so a Specimen or Essence skill gets its type color
    /// whatever its mutationFamily is. Other types fall through to the family checks, and anything
    /// unmatched, including None, returns white.
    /// </summary>
    public Color GetSkillColor()
    {
        if(type == SkillType.Specimen)
        {
            return new Color(0f, 1f, 0.66f, 1f);
        }
        else if(type == SkillType.Essence)
        {
            return new Color(1f, 0.27f, 0f, 1f);
        }


        if(mutationFamily == MutationFamily.Damage)
        {
            return new Color(1f, 0f, 0.3f, 1f);
        }
        else if(mutationFamily == MutationFamily.Support)
        {
            return new Color(0f, 1f, 0.38f, 1f);
        }
        else if (mutationFamily == MutationFamily.Deflect)
        {
            return new Color(0f, 0.64f, 1f, 1f);
        }
        else if (mutationFamily == MutationFamily.Special)
        {
            return new Color(0.85f, 0f, 1f, 1f);
        }

        return Color.white;
    }

    /// <summary>
    /// Reads only damageType, not type. Special and None both return white here, even though
    /// GetSkillColor gives Special its own color.
    /// </summary>
    public Color GetDamageColor()
    {
        if (damageType == MutationFamily.Damage)
        {
            return new Color(1f, 0f, 0.3f, 1f);
        }
        else if (damageType == MutationFamily.Support)
        {
            return new Color(0f, 1f, 0.38f, 1f);
        }
        else if (damageType == MutationFamily.Deflect)
        {
            return new Color(0f, 0.64f, 1f, 1f);
        }

        return Color.white;
    }


}
