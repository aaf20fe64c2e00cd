/*
 * Enum of scenes: NULL_SCENE is -1, Logo is 0, and the rest count up in order; MainMenu is an
 * alias of Start, value 1.
 */
namespace Dorradex.Managers
{
    public enum Scene
    {
        NULL_SCENE = -1,
        Logo,
        Start,
        Hub,
        Run,
        RunHub,
        World1,
        World2,
        World3,
        World4,
        WorldFinal,
        TrainingWorld,
        SurvivalChamber,
        BossRush,
        Cutscenes,
        Death,
        MainMenu = Start
    }
}
