/*
 * Keyboard-driven scene switcher for staging shots. Number keys 1 to 6 pick one entry of the
 * scenes list and deactivate the rest, and sceneType then decides which letter-key handler runs
 * each frame. Scene 1 swaps and spins characters, scene 2 swaps rooms, scene 3 snaps a camera rig
 * to preset pod rotations, and scene 4 cycles upgrade models while spinning them. Scenes 0 and 5
 * respond to no letter keys. Keypad plus and minus change speedMod, which scales the rotation
 * given to the two rotation roots.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrailerAnim : MonoBehaviour
{
    /// <summary>
    /// Multiplier on rotateSpeed. It changes by 0.1 per keypad press with no bounds, so it can
    /// reach zero or go negative and reverse the spin.
    /// </summary>
    float speedMod = 1;

    [Header("SCENES")]
    [SerializeField] public int sceneType;
    /// <summary>
    /// Lists are indexed directly: six scenes, six chars, four rooms, six pod transforms and two
    /// upgrades are needed, or the matching key throws ArgumentOutOfRangeException.
    /// </summary>
    [SerializeField] public List<GameObject> scenes;

    [Header("CHARS")]
    [SerializeField] public int charType; //0 Chemist, 1 Runner
    [SerializeField] public List<GameObject> chars;
    [SerializeField] public CFX_AutoRotate charsRotationRoot;

    [Header("ROOMS")]
    [SerializeField] public List<GameObject> rooms;

    [Header("PODS")]
    [SerializeField] public List<Transform> podTransforms;
    [SerializeField] public GameObject cameraPods;

    [Header("UPGRADES")]
    [SerializeField] public int upgradeType; // 0 None, 1 Glass, 2 Normal
    [SerializeField] public List<GameObject> upgrades;
    [SerializeField] public CFX_AutoRotate upgradesRotationRoot;

    [SerializeField] public float rotateSpeed = 50f;

    void Update()
    {
        // ChangeScene runs first, so a number key pressed this frame already decides which handler
        // below reads the letter keys.
        ChangeScene();
        UpdateSpeeds();

        if (sceneType == 1)
            ChangeChars();

        if (sceneType == 2)
            ChangeRooms();

        if (sceneType == 3)
            UpdatePodAngle();

        if (sceneType == 4)
            ChangeUpgrades();
    }

    void UpdateSpeeds()
    {
        if (Input.GetKeyDown(KeyCode.KeypadPlus))
            speedMod += 0.1f;

        if (Input.GetKeyDown(KeyCode.KeypadMinus))
            speedMod -= 0.1f;
    }

    void ChangeScene()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {

            DisableScenes();
            sceneType = 0;
            scenes[sceneType].SetActive(true);
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            DisableScenes();
            sceneType = 1;
            scenes[sceneType].SetActive(true);
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            DisableScenes();
            sceneType = 2;
            scenes[sceneType].SetActive(true);
        }
        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            DisableScenes();
            sceneType = 3;
            scenes[sceneType].SetActive(true);
        }
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            DisableScenes();
            sceneType = 4;
            scenes[sceneType].SetActive(true);
        }
        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            DisableScenes();
            sceneType = 5;
            scenes[sceneType].SetActive(true);
        }
    }

    void DisableScenes()
    {
        foreach (GameObject scene in scenes)
        {
            // Every scene is switched off before the chosen one is switched on, so at most one
            // entry is active after a number key.
            scene.SetActive(false);
        }
    }

    void ChangeRooms()
    {
        if (Input.GetKeyDown(KeyCode.Q))
        {
            DisableRooms();
            rooms[0].SetActive(true);

        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            DisableRooms();
            rooms[1].SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            DisableRooms();
            rooms[2].SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            DisableRooms();
            rooms[3].SetActive(true);
        }
    }

    void DisableRooms()
    {
        foreach (GameObject anim in rooms)
        {
            anim.SetActive(false);
        }
    }


    /// <summary>
    /// Sets the rotation vector every frame while in scene 1; for example, rotateSpeed 50 and
    /// speedMod 1.2 give 60 around y. Q hides every character and returns before W to U can show
    /// one.
    /// </summary>
    void ChangeChars()
    {
        //Rotate Character
        charsRotationRoot.rotation = new Vector3(0, 1, 0) * rotateSpeed * speedMod;

        //Change Char
        if (Input.GetKeyDown(KeyCode.Q))
        {
            DisableChars();
            return;
        }


        if (Input.GetKeyDown(KeyCode.W))
        {
            DisableChars();
            chars[0].SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            DisableChars();
            chars[1].SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            DisableChars();
            chars[2].SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            DisableChars();
            chars[3].SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.Y))
        {
            DisableChars();
            chars[4].SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.U))
        {
            DisableChars();
            chars[5].SetActive(true);
        }
    }

    void DisableChars()
    {
        foreach (GameObject c in chars)
        {
            c.SetActive(false);
        }
    }


    void UpdatePodAngle()
    {
        if (Input.GetKeyDown(KeyCode.Q))
        {
            // Switching the rig off before setting its rotation and on again afterwards makes its
            // components run OnDisable and OnEnable with the new rotation already in place.
            cameraPods.SetActive(false);
            cameraPods.transform.rotation = podTransforms[0].rotation;
            cameraPods.SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            cameraPods.SetActive(false);
            cameraPods.transform.rotation = podTransforms[1].rotation;
            cameraPods.SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            cameraPods.SetActive(false);
            cameraPods.transform.rotation = podTransforms[2].rotation;
            cameraPods.SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            cameraPods.SetActive(false);
            cameraPods.transform.rotation = podTransforms[3].rotation;
            cameraPods.SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            cameraPods.SetActive(false);
            cameraPods.transform.rotation = podTransforms[4].rotation;
            cameraPods.SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.Y))
        {
            cameraPods.SetActive(false);
            cameraPods.transform.rotation = podTransforms[5].rotation;
            cameraPods.SetActive(true);
        }
    }

    void ChangeUpgrades()
    {
        if (Input.GetKeyDown(KeyCode.Q))
        {
            // Q steps upgradeType 0 → 1 → 2 → 0. Stepping to 1 shows the first model, stepping to
            // 2 also shows the second without hiding the first, and wrapping to 0 hides both.
            upgradeType = upgradeType + 1;
            if (upgradeType == 3)
                upgradeType = 0;

            if (upgradeType == 0)
            {
                upgrades[0].SetActive(false);
                upgrades[1].SetActive(false);
            }
            else if (upgradeType == 1)
            {
                upgrades[0].SetActive(true);
            }
            else if (upgradeType == 2)
            {
                upgrades[1].SetActive(true);
            }
        }

        // Rewritten every frame, so keypad changes to speedMod take effect at once.
        upgradesRotationRoot.rotation = new Vector3(0, 1, 0) * rotateSpeed * speedMod;
    }

}
