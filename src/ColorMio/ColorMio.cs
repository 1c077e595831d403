/*
 * Recolors the tentacle by rewriting the tint in the tentacle shader constants just before each
 * tentacle render. Initialize installs the render and fixed-update hooks, loads custom gradients
 * from JSON, then registers menu options; gradients load before the menu so their names are
 * already in the choice list. The fixed-update hook advances currentTick cyclically up to maxTick,
 * and SetGradient resets maxTick whenever the gradient or rainbow duration changes. The render
 * hook picks a base color from the fixed RGB, a hue cycle or a gradient sampled at currentTick,
 * divides it by origColor and scales it by intensity.
 */
using MioModLoader;
using MioModdingApi;
using MioBinds;
using MioGame;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;


namespace ColorMio;

public class ColorMio : Mod
{
    public Vec_float_3 color;
    public Vec_float_3 outlineColor;
    public Vec_float_3 intensity;
    public float currentTick = 0;
    /// <summary>
    /// Counts fixed updates; the five-second reading holds at 60 ticks per second, and SetGradient
    /// overwrites it.
    /// </summary>
    public float maxTick = 5 * 60; // 5 seconds
    private readonly string[] colors = { "red", "green", "blue" };
    private static Dictionary<string, NumberOption> tints = new();
    private static Dictionary<string, NumberOption> outlines = new();
    private static ModMenuPage? modPage;
    private static NumberOption rainbowDuration;
    private static ChoiceOption gradientOption;
    private Dictionary<string, GradientPoint[]> gradientConfig = new();
    private List<string> gradientChoices = ["none", "rainbow"];
    private readonly Vec_float_3 zeroVect = new Vec_float_3() { Base = new _vec_storage_float_3() { x = 0, y = 0, z = 0 } };
    /// <summary>
    /// origColor is the divisor for the tint, so none of its channels may be zero.
    /// </summary>
    // for intensity calculation, fresh make it easier to remember (240, 212, 128) / (255, 255, 255) = (0.9411765, 0.83137256, 0.5019608)
    private readonly Vec_float_3 origColor = new Vec_float_3() { Base = new _vec_storage_float_3() { x = 0.9411765f, y = 0.83137256f, z = 0.5019608f } };

    public override void Initialize()
    {
        Hooks();
        LoadGradients();
        ConnectMenus();
    }

    public void ConnectMenus()
    {
        modPage = ModMenu.RegisterMod(this, "Color Mio", "Color Mio");

        try
        {
            // Each call registers red, green and blue options, and the lambda writes the chosen
            // channel into the field through SetColorChannel.
            RegisterRGB("tint", "Tint", 1, "The {0} value of the tentacle color.", tints, (value, c) => SetColorChannel(ref color, c, value));
            RegisterRGB("int", "Intensity", 1, "The {0} intensity value of the tentacle color.", tints, (value, c) => SetColorChannel(ref intensity, c, value));

            gradientOption = modPage.RegisterChoice("gradient_choice", "Gradient", gradientChoices, 0, "Choose a gradient to cycle through");
            rainbowDuration = modPage.RegisterNumber("rainbow_duration", "Rainbow duration", 1, 20, 1, 5, "How long to cycle through all the colours when rainbow gradient is selected", "{0} seconds");

            // Both handlers recompute maxTick, so the cycle length follows the menu.
            gradientOption.Changed += index => SetGradient();
            rainbowDuration.Changed += duration => SetGradient();

            SetGradient();
        }
        catch (Exception e)
        {
            // Returning leaves any options registered so far active; the render hook still falls
            // back to "none" while gradientOption is null.
            LogMessage("Could not initialize options: " + e);
            return;
        }
    }

    private static void SetColorChannel(ref Vec_float_3 color, string channel, int value)
    {
        // The switch writes the channel through the ref parameter, so the caller's field changes;
        // an unknown channel name is ignored.
        switch (channel)
        {
            case "red":
                color.x = value;
                break;
            case "green":
                color.y = value;
                break;
            case "blue":
                color.z = value;
                break;
            default:
                break;
        }
    }

    private unsafe void Hooks()
    {
        On.MioGame.GlobalFunctions.game.On_renderer.render_tentacle_2.Prefix += Render_tentacle_prefix;
        On.MioGame.On_Game.fixed_update.Prefix += Fixed_update_Prefix;
    }

    private void LoadGradients()
    {
        string path = Path.Combine(GetModConfigPath(), "gradients.json");
        // A missing file is created holding an empty JSON object, so later runs have a file to
        // edit, e.g. {"fire":[{"r":255,"g":0,"b":0,"t":0},{"r":255,"g":200,"b":0,"t":120}]}.
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // write empty dict
            Dictionary<string, GradientPoint[]> dict = new();
            File.WriteAllText(path, JsonSerializer.Serialize(dict, new JsonSerializerOptions()
            {
                WriteIndented = true,
            }));
        }

        try {
            Dictionary<string, GradientPoint[]>? config = JsonSerializer.Deserialize<Dictionary<string, GradientPoint[]>>(File.ReadAllText(path));
            if (config != null)
            {
                gradientConfig = config;
                // Gradient names are appended after "none" and "rainbow", so choice indices 0 and
                // 1 stay fixed.
                gradientChoices.AddRange(gradientConfig.Keys);
            }
        }
        catch (Exception e) {
            // The unreadable file is copied to path + ".broken" and gradientConfig stays empty; a
            // failed copy is ignored.
            LogMessage($"could not read {path}, using defaults: " + e.Message);
            try
            {
                File.Copy(path, path + ".broken", overwrite: true);
            }
            catch
            {
            }
        }
    }
    private unsafe void Fixed_update_Prefix(MioGame.Game* __this)
    {
        // Float modulo wraps the counter, e.g. maxTick 300: 299 + 1 = 300 becomes 0.
        currentTick = (currentTick + 1) % maxTick;
    }

    private static Vec_float_3 Lerp_Vectors(Vec_float_3 a, Vec_float_3 b, float r)
    {
		return new Vec_float_3()
		{
			Base = new _vec_storage_float_3()
			{
				x = a.x * (1 - r) + b.x * r,
				y = a.y * (1 - r) + b.y * r,
				z = a.z * (1 - r) + b.z * r
			}
		};
    }

    private static Vec_float_3 Gradient_Point_as_Vec(GradientPoint point)
    {
        return new Vec_float_3() {
            Base = new _vec_storage_float_3() {
                x = point.r,
                y = point.g,
                z = point.b
            }
        };
    }
    
    /// Finds the pair of points `t` falls between and lerps between them.
    private static Vec_float_3 Lerp_Gradient(GradientPoint[] gradient, float t)
    {
        // The points must be sorted by ascending t for this search; with points at t 0 and 120 and
        // t = 30 it stops at index 0.
        int index = -1;
        for (int i = 0; i < gradient.Length - 1; i++)
        {
            if (gradient[i].t <= t && t < gradient[i + 1].t)
            {
                index = i;
                break;
            }
        }
        
        // Reached when t is before the first point or at or after the last, or the array has one
        // point; an empty array throws here.
        if (index == -1)
        {
            return Gradient_Point_as_Vec(gradient[0]);
        }

        GradientPoint pre = gradient[index];
        GradientPoint post = gradient[index + 1];

        // Fraction of the way between the two points, e.g. (30 - 0) / (120 - 0) = 0.25.
        float r = (t - pre.t) / (post.t - pre.t);

        return Lerp_Vectors(Gradient_Point_as_Vec(pre), Gradient_Point_as_Vec(post), r);
    }

    /// Adapted from a Stack Overflow answer.
    private static Vec_float_3 HueToRGB(float hue)
    {
        float k_func(float n, float h) => (n + h / 60f) % 6;
        // Each channel comes out in 0 to 1, e.g. hue 0 gives k values 5, 3 and 1, so (1, 0, 0);
        // hue 120 gives k values 1, 5 and 3, so (0, 1, 0).
        float f_func(float n, float h) => 1 - Math.Max(0, Math.Min(k_func(n, h), Math.Min(4 - k_func(n, h), 1)));

        float r = f_func(5, hue); // k(n) = (5 + hue / 60f) % 6, since part of the `k_func(5, hue)` function
        float g = f_func(3, hue);
        float b = f_func(1, hue);

        return new Vec_float_3()
        {
            Base = new _vec_storage_float_3()
            {
                x = r,
                y = g,
                z = b,
            }
        };
    }

    private unsafe void Render_tentacle_prefix(uint idx, Mio.Tentacle* t, Vec_float_3 chain_u, Vec_float_3 chain_v, Array_Vec_float_3* chain, Array_Shader__Tentacle_vertex* vertices, Array_unsigned_int* indices, Shader.Tentacle_consts* consts)
    {
        // Writing through this ref at the end updates the constants the renderer is about to use.
        ref Vec_float_3 tint = ref consts->tint;
        Vec_float_3 rgb_tint = new();

        string gradient = gradientOption?.Value ?? "none";

        switch (gradient)
        {
            case "none":
                rgb_tint = MultiplyVector(color, 0.003921569f); // 0.003921569f == 1/255, float division is slow I think?
                break;
            case "rainbow":
				// The hue sweeps 0 to 360 once per maxTick cycle; its 0 to 1 output needs no 1/255
				// scaling, unlike the other cases.
				rgb_tint = HueToRGB(currentTick / maxTick * 360);
                break;
            default:
                // Gradient colors are on the 0 to 255 scale and t is measured in ticks, matching
                // currentTick.
                rgb_tint = MultiplyVector(Lerp_Gradient(gradientConfig[gradient], currentTick), 0.003921569f);
                break;
        }
        
        // Dividing by origColor makes a color equal to it map to 1, e.g. RGB (240, 212, 128) gives
        // rgb_tint = origColor and tint = intensity.
        tint = MultiplyVector(rgb_tint, MultiplyVector(DivideVector(1, origColor), intensity));
    }

    #pragma warning disable IDE1006
    private unsafe void Mio_hair_outline_color_Hook(On.MioGame.GlobalFunctions.game.On_renderer.orig_mio_hair_outline_color orig, Vec_float_3* retBuffer)
    {
        ref Vec_float_3 outlineColor = ref Unsafe.AsRef<Vec_float_3>(retBuffer);
        outlineColor.x = this.outlineColor.x;
        outlineColor.y = this.outlineColor.y;
        outlineColor.z = this.outlineColor.z;
    }
    #pragma warning restore IDE1006

    private void PrintVector(ref Vec_float_3 vec)
    {
    	LogMessage("x: " + vec.x);
        LogMessage("y: " + vec.y);
        LogMessage("z: " + vec.z);
    }

    /// multiplies each component of `vec` by `multiplier`
    private static Vec_float_3 MultiplyVector(Vec_float_3 vec, float multiplier)
    {
        vec.x *= multiplier;
		vec.y *= multiplier;
		vec.z *= multiplier;
		return vec;
	}

    private static Vec_float_3 MultiplyVector(Vec_float_3 vec1, Vec_float_3 vec2)
    {
        vec1.x *= vec2.x;
        vec1.y *= vec2.y;
        vec1.z *= vec2.z;
        return vec1;
    }

    /// divides each component of `vec` by `numerator`, resulting int `numerator / vec[component]`
    private static Vec_float_3 DivideVector(float numerator, Vec_float_3 vec)
    {
        // With origColor, 1 / 0.9411765 gives 1.0625 for x.
        vec.x = numerator / vec.x;
        vec.y = numerator / vec.y;
        vec.z = numerator / vec.z;
        return vec;
    }
    
    private void RegisterRGB(string id, string title, int initialValue, string description, Dictionary<string, NumberOption> collection, Action<int, string> changed)
    {
        if (modPage is null)
            return;

        foreach (string c in colors)
        {
            // Option ids become "red_tint", "green_tint" and so on, each ranging 0 to 255 in steps
            // of 1.
            collection[c] =  modPage.RegisterNumber($"{c}_{id}", $"{title} ({c})", 0, 255, 1, initialValue,
            string.Format(description, c), "{0}");
            collection[c].Changed += (value) => changed(value, c);
            // Calling changed with the current value right away fills the target field before the
            // user changes anything.
            changed(collection[c].Value, c);
        }
    }

    private void SetGradient()
    {
        switch (gradientOption.Value)
        {
            case "rainbow":
                // Duration is in seconds, e.g. 10 gives 600 ticks.
                maxTick = rainbowDuration.Value * 60;
                break;
            // The fixed color ignores currentTick, so maxTick is left as it is.
            case "none":
                break;
            default:
                // The cycle ends at the last point's t, so this needs at least one point and the
                // last must have the largest t.
                maxTick = gradientConfig[gradientOption.Value][gradientConfig[gradientOption.Value].Length - 1].t;
                break;
        }
    }
}
