// Stand-in for the game's Mafi.Core.Entities.Animations: a machine's animation settings.
namespace Mafi.Core.Entities.Animations;

public record AnimationParams(bool IsLooping, Percent Speed)
{
    public static AnimationParams Loop(Percent speed) => new AnimationParams(true, speed);
}
