/*
 * An asset for one dialog: a text key, an audio name, a speaker image and content blocks, plus an
 * id, flags for interaction after the dialog and an optional insight value.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewDialog", menuName = "Deflector/Dialog", order = 2)]
public class DialogSO : ScriptableObject
{
    public string dialogTextKey;
    public string dialogAudioName;
    public bool interactableAfter;
    public bool SaveNarrativeShown;
    public int id;
    public Sprite characterImage;
    public List<DialogBlock> dialogBlocks;
    [Tooltip("Values of the insight. Leave in -1 if no insight")]
    public Vector2 insight = new Vector2(-1, -1);
}
