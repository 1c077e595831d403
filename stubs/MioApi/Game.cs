// Stand-in for the game's own types that mods see through its hooks; all but the tentacle's shader
// constants are opaque here.
using MioBinds;

namespace MioGame;

public struct Game;

public static class Mio
{
    public struct Tentacle;
}

public static class Shader
{
    public struct Tentacle_consts
    {
        public Vec_float_3 tint;
    }
}
