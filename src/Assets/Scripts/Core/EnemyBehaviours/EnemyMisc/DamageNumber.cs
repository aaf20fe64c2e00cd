/*
 * Shows a floating damage number or deflect-combo label that a random physics force pushes,
 * animates and switches off after one second. Each display call first cancels any pending
 * auto-disable and zeroes velocity, so an object reused before its timer ends restarts cleanly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DamageNumber : MonoBehaviour
{
    private Rigidbody rb;
    private Animator anim;
    /// <summary>
    /// Height that each DisplayDamageNum call adds to the current position; set through
    /// SetHeightOffset.
    /// </summary>
    private float offset;

    [SerializeField] private TextMeshPro damageNum;
    [SerializeField] private Localization.LocalizeTM deflectCombo;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        // Gives this text its own copy of the material, so the glow color set later does not
        // change other texts that share the original.
        damageNum.fontSharedMaterial = new Material(damageNum.fontSharedMaterial);
    }

    public void DisplayDamageNum(int num, MutationFamily family)
    {
        StopAllCoroutines();
        rb.velocity = Vector3.zero;
        // Adds offset to wherever the object already sits, unlike DisplayCombo, which sets an
        // absolute position.
        transform.position += new Vector3(0, offset, 0);
        damageNum.text = num.ToString();

        damageNum.color = family == MutationFamily.Damage ? new Color(1f, 0, 0.1f, 1) :
                            family == MutationFamily.Support ? new Color(0.33f, 1, 0.57f, 1) :
                            family == MutationFamily.Deflect ? new Color(0f, 1, 0.5f, 1) : Color.white;

        // Glow components go above 1, unlike the text colors. Families with no case here use white
        // for both the text and the glow.
        Color glowCol = family == MutationFamily.Damage ? new Color(3, 0, 0.3f, 1) :
                            family == MutationFamily.Support ? new Color(0.16f, 3, 0.04f, 1) :
                            family == MutationFamily.Deflect ? new Color(0.04f, 1.3f, 3, 1) : Color.white;
        damageNum.fontSharedMaterial.SetVector(TMPro.ShaderUtilities.ID_GlowColor, glowCol);

        anim.Play("NumberDisplay", -1, 0);
        rb.AddForce(new Vector3(UnityEngine.Random.Range(-500, 500), UnityEngine.Random.Range(500, 800), UnityEngine.Random.Range(-200, 200)));
        StartCoroutine(AutoDisable(1));
    }

    public void DisplayCombo(int combo, Vector3 position, float offset)
    {
        StopAllCoroutines();
        rb.velocity = Vector3.zero;
        transform.position = position + new Vector3(0, offset, 0);

        deflectCombo.SetLocalizationKey("combat_deflect");
        TMP_Text tmp = deflectCombo.GetTMP();
        // Appends the count to the text the label holds after the key is set; for example, combo 4
        // adds " x4".
        tmp.text = $"{tmp.text} x{combo}";

        anim.Play("NumberDisplay", -1, 0);
        rb.AddForce(new Vector3(UnityEngine.Random.Range(-200, 200), UnityEngine.Random.Range(400, 800), UnityEngine.Random.Range(-100, 100)));
        StartCoroutine(AutoDisable(1));
    }

    public IEnumerator AutoDisable(float time)
    {
        yield return new WaitForSeconds(time);
        rb.velocity = Vector3.zero;
        gameObject.SetActive(false);
    }

    public void SetHeightOffset(float newOffset) { offset = newOffset; }
}
