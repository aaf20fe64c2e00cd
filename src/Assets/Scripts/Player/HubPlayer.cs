/*
 * Controls the character shown in the hub scene. Awake reads the chosen character and skin from
 * AppController and shows the matching model. While canMove is set, Update reads movement input
 * and mouse aim and FixedUpdate turns the input into horizontal velocity. LateUpdate updates the
 * animator and turns the model toward the movement direction. SelectCharacterAndSkin swaps models
 * by hiding the parent of the current rotationRoot and showing the new one, then resets position
 * and facing.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class HubPlayer : MonoBehaviour
{
    private InputManager inputManager;
    [SerializeField] private Transform startPoint = default;
    [SerializeField] private CharacterType characterType = default;
    [SerializeField] private int skin = default;

    private Rigidbody rb;
    private Animator anim;

    // Movement
    private Vector3 movement;

    /// <summary>
    /// Set from the mouse raycast; left unchanged while a controller is in use.
    /// </summary>
    protected Vector3 target;

    private bool canMove;

    #region Stats

    [Header("STATS")]
    [SerializeField] private float speed = default;

    #endregion

    #region Characters

    [Header("CHARACTERS")]
    [SerializeField] List<Skins> characters;
    [SerializeField] GameObject hiddenRotationRoot = default;
    /// <summary>
    /// The model currently shown; null until the first SelectCharacterAndSkin call.
    /// </summary>
    GameObject rotationRoot = default;

    #endregion

    // ***** GENERIC METHODS ***** //

    #region Generic Methods

    // Metodo de Unity, se ejecuta al iniciar la escena
    private void Awake()
    {
        inputManager = AppController.Instance.GetInputManager();
        rb = GetComponent<Rigidbody>();
        characterType = AppController.Instance.GetSceneCharacter();
        skin = AppController.Instance.GetSceneCharacterSkin();
        SelectCharacterAndSkin(characterType, skin, false);
    }

    // Metodo de Unity, se ejecuta cada frame
    private void Update()
    {
        if (canMove)
        {
            UpdateAimPosition();
            CheckInput();
        }
    }

    // Metodo de Unity, se ejecuta cada frame de la fisica
    private void FixedUpdate()
    {
        if (canMove)
        {
            ApplyMovement();
        }
    }

    // Metodo de Unity, se ejecuta al final del metodo Update
    private void LateUpdate()
    {
        UpdateAnimatorValues();
        BodyAim();
    }

    #endregion

    #region Start

    public void ResetCharacterPosition()
    {
        Vector3 startPos = startPoint.position;
        // The start point is dropped to height 0.
        startPos.y = 0;
        transform.position = startPos;

        float yRot = 0f;

        // Each listed character type gets its own fixed starting yaw, and any other type keeps 0;
        // the Eradicator also starts with its animator holding a boomerang.
        if (characterType == CharacterType.Eradicator)
        {
            anim.SetBool("hasBoomerang", true);
            yRot = 106.1f;
        }
        else if (characterType == CharacterType.Slasher)
        {
            yRot = 162f;
        }
        else if (characterType == CharacterType.Gunslinger)
        {
            yRot = 37.1f;
        }
        else if (characterType == CharacterType.Spark)
        {
            yRot = -119f;
        }
        else if (characterType == CharacterType.Lightfist)
        {
            yRot = -20f;
        }
        else if (characterType == CharacterType.Corrupted)
        {
            yRot = -64f;
        }

        rotationRoot.transform.rotation = Quaternion.Euler(0, yRot, 0);
    }

    #endregion

    #region Movement Methods

    // Método que recibe el input y aplica el movimiento
    private void UpdateMovement(float x, float z)
    {
        // Para que la Magnitud del vector de movimiento no sea mayor a 1  
        if (x != 0 || z != 0)
        {
            // Any nonzero input is rescaled to length 1, not just clamped: (0.3, 0.4) becomes
            // (0.6, 0.8).
            Vector2 move = new Vector2(x, z);
            Vector2 newMagnitude = (1 / move.magnitude) * move;
            x = newMagnitude.x;
            z = newMagnitude.y;
        }

        // Input is mapped onto the camera's up and right axes; BodyAim and ApplyMovement then
        // ignore the vertical part.
        movement = Camera.main.transform.up.normalized * z + Camera.main.transform.right.normalized * x;
    }

    // Metodo donde se indica el movimiento.
    protected virtual void ApplyMovement()
    {
        // Vertical velocity is set to 0 every physics step.
        rb.velocity = new Vector3(movement.x * speed, 0, movement.z * speed);
    }

    // Metodo que deuvelve la posicion del raton en el mapa
    private void UpdateAimPosition()
    {
        // Para el mando no se actualiza la posición
        if (!AppController.Instance.GetInputManager().UsingController())
        {
            // Raycast de la posicion del raton
            RaycastHit hit;
            // Only the Mouse Raycast layer within 100 units is hit; on a miss, hit keeps its
            // default and target becomes the world origin.
            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100f, LayerMask.GetMask("Mouse Raycast"));

            target = new Vector3(hit.point.x, hit.point.y, hit.point.z);
        }
    }
    #endregion

    #region Animator Methods

    // Metodo que actualiza las variables del Animator
    private void UpdateAnimatorValues()
    {
        // Skipped when no animator was found or its object is inactive.
        if (anim != null && anim.gameObject.activeSelf)
        {
            // Booleana de si se esta movienco
            anim.SetBool("isMoving", movement != Vector3.zero);
        }
    }
    #endregion

    #region Input Methods

    // Metodo que comprueba lo que se esta pulsando
    private void CheckInput()
    {
        UpdateMovement(inputManager.GetInputMap("Game").FindAction("Movement").ReadValue<Vector2>().x, 
                       inputManager.GetInputMap("Game").FindAction("Movement").ReadValue<Vector2>().y);
    }
    #endregion

    #region Body Movement
    private void BodyAim()
    {
        movement.y = 0;
        // Turns only while there is movement, so standing still keeps the last facing.
        if (movement != Vector3.zero) rotationRoot.transform.rotation = Quaternion.Lerp(rotationRoot.transform.rotation, Quaternion.LookRotation(movement), 10 * Time.deltaTime);
    }
    #endregion

    #region Set and Get

    public void StopMovement()
    {
        movement = Vector3.zero;
        rb.velocity = Vector3.zero;
    }

    public void CanMove(bool newState)
    {
        canMove = newState;

        // Turning movement off also zeroes movement and velocity so the body stops at once.
        if (!newState) StopMovement();
    }

    public void SelectCharacterAndSkin(CharacterType newChar, int newSkin, bool hidden = false)
    {
        skin = newSkin;
        characterType = newChar;

        // The previous model's parent is hidden before the switch; on the first call rotationRoot
        // is still null.
        if (rotationRoot != null) rotationRoot.transform.parent.gameObject.SetActive(false);

        // The hidden root keeps the previous anim reference.
        if (hidden) rotationRoot = hiddenRotationRoot;
        else
        {
            // characters is indexed by the CharacterType value and then by skin, so both lists
            // must cover those indices.
            rotationRoot = characters[(int)newChar].skin[newSkin];
            anim = rotationRoot.transform.GetComponentInChildren<Animator>(true);
        }

        rotationRoot.transform.parent.gameObject.SetActive(true);

        // Position and facing are reset on every switch.
        ResetCharacterPosition();
    }

    public CharacterType GetCharacterType() { return characterType; }
    public int GetSkin() { return skin; }
    public int GetSkinsAmount(CharacterType character) { return characters[(int)character].skin.Count; }
    #endregion

    /// <summary>
    /// Serializable so each character's skin list can be set in the inspector.
    /// </summary>
    [System.Serializable]
    struct Skins
    {
        public List<GameObject> skin;
    }
}
