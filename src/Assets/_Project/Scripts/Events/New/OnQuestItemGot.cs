/*
 * Event carrying the type of a quest item that was obtained.
 */
using Dorradex.Managers;

public class OnQuestItemGot : Event
{
    public QuestItemType Item;
    public OnQuestItemGot(QuestItemType item)
    {
        Item = item;
    }
}
