/*
 * Event carrying the type of a quest item that was removed.
 */
using Dorradex.Managers;

public class OnQuestItemRemoved : Event
{
    public QuestItemType Item;
    public OnQuestItemRemoved(QuestItemType item)
    {
        Item = item;
    }
}
