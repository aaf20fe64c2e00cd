/*
 * Event carrying the id of a quest that was completed.
 */
using Dorradex.Managers;


public class OnQuestCompleted : Event {
    public int QuestId;

    public OnQuestCompleted(int questId)
    {
        QuestId = questId;
    }

}
