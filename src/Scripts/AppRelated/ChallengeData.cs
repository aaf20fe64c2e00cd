/*
 * Serializable challenge entry: id, unlock type, unlock value and int data.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ChallengeData
{
    public int id;
    public UnlockType type;
    public int unlock;
    public List<int> data;
}
