// The build indexes of the game's scenes.
namespace ZenleVia.PlanetFactory
{
    public enum SceneIndexes
    {
        MainMenu = 1,
        Game = 2
    }
}
