// Stand-in for the mod loader's hooks on the game's Game methods; the host fires them where the game
// would call the method.
using MioGame;

namespace On.MioGame;

public static class On_Game
{
    public static class fixed_update
    {
        public unsafe delegate void Handler(Game* __this);

        public static event Handler? Prefix;

        public static unsafe void Invoke(Game* __this) => Prefix?.Invoke(__this);

        public static void Clear() => Prefix = null;
    }
}
