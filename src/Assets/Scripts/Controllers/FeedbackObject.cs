using System;
using MoreMountains.Feedbacks;

/// <summary>
/// Serializable pairing of a name with an MMFeedbacks to play.
/// </summary>
[Serializable]
public class FeedbackObject
{
    public string name;
    public MMFeedbacks feedback;
}
