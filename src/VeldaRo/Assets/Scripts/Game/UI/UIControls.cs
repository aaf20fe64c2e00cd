using Dorradex.Managers;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]

public class UIControls : MonoBehaviour
{
    private Image image;

    public Sprite keyboard, controller;

    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        // The input device is polled every frame, so the prompt sprite swaps as soon as the device
        // changes.
        if (AppController.Instance.GetInputManager().UsingController())
        {
            image.sprite = controller;
        }
        else
        {
            image.sprite = keyboard;
        }
    }
}
