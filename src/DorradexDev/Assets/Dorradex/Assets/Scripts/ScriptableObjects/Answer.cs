using System;

/// <summary>
/// Serializable dialog answer: text key, whether to call a function, and its name.
/// </summary>
[Serializable]
public class Answer
{
    public string answerKey;
    public bool CallFunction;
    public string function;
}
