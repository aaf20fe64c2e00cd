/*
 * Declares an enum with no named members, so its default value, zero, has no name.
 */
namespace Dorradex.Managers
{
    public enum QuestItemType
    {
    }
}
