/*
 * Every blinkSpeed seconds, sets the attached Light's intensity to a random value between
 * minIntensity and maxIntensity, using a coroutine that starts itself again after each change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlinkingLight : MonoBehaviour
{
    public float minIntensity = 1f;
    public float maxIntensity = 7f;
    public float blinkSpeed = 0.1f;

    private Light myLight;

    void Awake()
    {
        myLight = GetComponent<Light>();
        StartCoroutine(Flash());
    }


    public IEnumerator Flash()
    {
        yield return new WaitForSeconds(blinkSpeed);

        myLight.intensity = Random.Range(minIntensity, maxIntensity);

        StartCoroutine(Flash());
    }

}
