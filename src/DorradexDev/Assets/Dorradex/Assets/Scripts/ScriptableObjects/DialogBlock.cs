using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable dialog block with an optional replacement image and its answers.
/// </summary>
[Serializable]
public class DialogBlock
{
    public Sprite replaceImage;
    public List<Answer> decisions;
}
