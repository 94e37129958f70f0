// Stand-in for the game's Mafi.Collections: its dictionary type.
namespace Mafi.Collections;

public class Dict<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    where TKey : notnull
{
}
