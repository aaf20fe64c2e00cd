/*
 * Places and turns an aim indicator on the player and reports its position. GetPosition refreshes
 * the transform from the player and aim input, then returns the aim child's position. Activate and
 * Deactivate set the sprite's alpha to 1 or 0, and HideControllerAim moves it between half and
 * full alpha depending on the legacy aim axes.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Dorradex.Managers;

public class PlayerControllerAim : MonoBehaviour
{
    private InputManager inputManager;

    public SpriteRenderer sprite;
    public Transform aim;

    #region Initializers

    private void Awake()
    {
        inputManager = AppController.Instance.GetInputManager();
    }

    public Vector3 GetPosition(PlayerBehaviour player)
    {
        UpdateTransform(player);
        return this.aim.transform.position;
    }

    #endregion

    #region Updaters

    private void UpdateTransform(PlayerBehaviour player)
    {
        // Without a player or an enabled Game map nothing moves, and the last transform's position
        // is returned.
        if ((player != null) && (AppController.Instance.GetInputManager().IsInputMapEnabled("Game")))
        {
            HideControllerAim();

            transform.position = player.transform.position;

            Vector3 direction;

            Vector2 value = inputManager.GetInputMap("Game").FindAction("Aim").ReadValue<Vector2>();

            if (value != Vector2.zero)
            {
                // Stick input is mapped onto the camera's up and right axes and flattened, so
                // aiming follows screen orientation.
                direction = Camera.main.transform.up.normalized * value.y + Camera.main.transform.right.normalized * value.x;
                direction.y = 0;
            }
            else
            {
                // With no aim input the indicator follows the player's movement; if that is zero
                // too, rotation is left unchanged.
                direction = player.GetMovement();
            }

            if (direction != Vector3.zero)
            {
                Quaternion lookRotation = Quaternion.LookRotation(direction, Vector3.up);
                // RotateTowards with a zero step returns its first argument, so this snaps
                // straight to lookRotation.
                transform.rotation = Quaternion.RotateTowards(lookRotation, transform.rotation, 0f);
            }
        }
    }

    private void HideControllerAim()
    {
        Color newColor = sprite.color;

        // Alpha 0 or 1 with idle axes drops to 0.5; an in-between alpha goes back to 1 once an
        // axis moves.
        if (sprite.color.a == 0 || sprite.color.a == 1)
        {
            if (Input.GetAxis("Aim Horizontal") == 0 && Input.GetAxis("Aim Vertical") == 0)
            {
                newColor.a = 0.5f;
            }
        }
        else if (sprite.color.a < 1)
        {
            if (Input.GetAxis("Aim Horizontal") != 0 || Input.GetAxis("Aim Vertical") != 0)
            {
                newColor.a = 1f;
            }
        }

        sprite.color = newColor;
    }

    public void Activate()
    {
        if ((AppController.Instance.GetCurrentScene() == Scene.Run) && (sprite.color.a == 0) && (AppController.Instance.GetInputManager().IsInputMapEnabled("Game")))
        {
            Color newColor = sprite.color;
            newColor.a = 1;
            sprite.color = newColor;
        }
    }

    public void Deactivate()
    {
        if (sprite != null)
        {
            if (sprite.color.a > 0)
            {
                Color newColor = sprite.color;
                newColor.a = 0;
                sprite.color = newColor;
            }
        }
    }

    #endregion
}
