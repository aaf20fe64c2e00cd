/*
 * Gives each direct child a random uniform scale and random whole-degree rotations on the chosen
 * axes. SetName gives every child the same name, and Reset restores unit scale and zero rotation.
 */
using UnityEngine;

public class AssetRandomizer : MonoBehaviour
{
    [SerializeField] float minScale = 1;
    [SerializeField] float maxScale = 1;

    [SerializeField] bool randomizeScale;
    [SerializeField] bool randomizeXRotation;
    [SerializeField] bool randomizeYRotation;
    [SerializeField] bool randomizeZRotation;

    [SerializeField] string name;

    public void Randomize()
    {
        foreach (Transform child in transform)
        {
            if (randomizeScale)
            {
                // The float overload of Range can return either end; with the default 1 to 1, the
                // scale stays 1.
                float scale = Random.Range(minScale, maxScale);
                child.localScale = Vector3.one * scale;
            }

            float X = child.localEulerAngles.x;
            float Y = child.localEulerAngles.y;
            float Z = child.localEulerAngles.z;

            if (randomizeXRotation)
                X = (float)Random.Range(0, 360);

            if (randomizeYRotation)
                Y = (float)Random.Range(0, 360);

            if (randomizeZRotation)
                Z = (float)Random.Range(0, 360);

            child.localEulerAngles = new Vector3(X, Y, Z);
        }
    }

    public void SetName()
    {
        foreach (Transform child in transform)
        {
            child.name = name;
        }
    }

    public void Reset()
    {
        foreach (Transform child in transform)
        {
            child.localScale = Vector3.one;
            child.localEulerAngles = Vector3.zero;
        }
    }
}
