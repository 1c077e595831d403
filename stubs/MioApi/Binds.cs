// Stand-in for the game's generated native bindings: only the vector and array types that mods use.
namespace MioBinds;

public struct _vec_storage_float_3
{
    public float x;
    public float y;
    public float z;
}

public struct Vec_float_3
{
    public _vec_storage_float_3 Base;

    public float x { readonly get => Base.x; set => Base.x = value; }
    public float y { readonly get => Base.y; set => Base.y = value; }
    public float z { readonly get => Base.z; set => Base.z = value; }
}

public struct Array_Vec_float_3;

public struct Array_Shader__Tentacle_vertex;

public struct Array_unsigned_int;
