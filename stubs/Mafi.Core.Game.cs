// Stand-in for the game's Mafi.Core.Game: the config type of a mod.
namespace Mafi.Core.Game;

public interface IConfig
{
}
