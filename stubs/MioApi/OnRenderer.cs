// Stand-in for the mod loader's hooks on the game's renderer functions; the host fires them where the
// game would call the function.
using MioBinds;
using MioGame;

namespace On.MioGame.GlobalFunctions.game;

public static class On_renderer
{
    public unsafe delegate void orig_mio_hair_outline_color(Vec_float_3* retBuffer);

    public static class render_tentacle_2
    {
        public unsafe delegate void Handler(uint idx, Mio.Tentacle* t, Vec_float_3 chain_u, Vec_float_3 chain_v, Array_Vec_float_3* chain, Array_Shader__Tentacle_vertex* vertices, Array_unsigned_int* indices, Shader.Tentacle_consts* consts);

        public static event Handler? Prefix;

        public static unsafe void Invoke(uint idx, Mio.Tentacle* t, Vec_float_3 chain_u, Vec_float_3 chain_v, Array_Vec_float_3* chain, Array_Shader__Tentacle_vertex* vertices, Array_unsigned_int* indices, Shader.Tentacle_consts* consts)
        {
            Prefix?.Invoke(idx, t, chain_u, chain_v, chain, vertices, indices, consts);
        }

        public static void Clear() => Prefix = null;
    }
}
