/*
 * Drives the mod through its menu page and the game's hooks, then checks the tint the render hook
 * writes. Start points Mod.ConfigRoot at a fresh temporary folder and can first write a gradients
 * file there. It then clears both hooks and initializes a new mod. Mod.ConfigRoot and the hooks
 * are static, so tests must not run in parallel. Tick fires fixed_update the given number of times
 * on one Game. AssertTint renders into a new constants struct and compares each channel to three
 * decimal places.
 */
using System;
using System.IO;
using MioGame;
using MioModLoader;
using MioModdingApi;
using On.MioGame;
using On.MioGame.GlobalFunctions.game;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ColorMio.Tests;

/// <summary>
/// Each test loads the mod as the mod loader does, then plays the player's and the game's part.
/// The expected tints divide the wanted colour by the game's own shade (240, 212, 128).
/// </summary>
public class ColorMioTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own random folder, which
    /// Dispose deletes with all its contents.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private string GradientsPath => Path.Combine(root, "ColorMio", "gradients.json");

    public void Dispose() => Directory.Delete(root, recursive: true);

    private ModMenuPage Start(string? gradients = null)
    {
        Mod.ConfigRoot = root;
        if (gradients != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GradientsPath)!);
            File.WriteAllText(GradientsPath, gradients);
        }
        On_renderer.render_tentacle_2.Clear();
        On_Game.fixed_update.Clear();
        ColorMio mod = new();
        mod.Initialize();
        return ModMenu.Pages[mod];
    }

    /// <summary>
    /// TrySet takes text, so the value is formatted into a string, and the test fails if the option
    /// rejects it.
    /// </summary>
    private static void Set(ModMenuPage page, string id, object value) => Assert.True(page.Options[id].TrySet($"{value}"));

    private static unsafe void Tick(int count)
    {
        Game game = new();
        for (int i = 0; i < count; i++)
            On_Game.fixed_update.Invoke(&game);
    }

    private static unsafe void AssertTint(float x, float y, float z)
    {
        Shader.Tentacle_consts consts = new();
        On_renderer.render_tentacle_2.Invoke(0, null, new(), new(), null, null, null, &consts);
        Assert.Equal(x, consts.tint.x, 3);
        Assert.Equal(y, consts.tint.y, 3);
        Assert.Equal(z, consts.tint.z, 3);
    }

    private static void SetColour(ModMenuPage page, string id, int red, int green, int blue)
    {
        Set(page, $"red_{id}", red);
        Set(page, $"green_{id}", green);
        Set(page, $"blue_{id}", blue);
    }

    [Fact]
    public void LoadRegistersTheOptionsAndWritesAnEmptyGradientsFile()
    {
        ModMenuPage page = Start();

        Assert.Equal("Color Mio", page.Name);
        Assert.Equal(["red_tint", "green_tint", "blue_tint", "red_int", "green_int", "blue_int", "gradient_choice", "rainbow_duration"], page.Options.Keys);
        // With no gradients file present, loading leaves an empty JSON object there.
        Assert.Equal("{}", File.ReadAllText(GradientsPath));
        Assert.Equal(["none", "rainbow"], ((ChoiceOption)page.Options["gradient_choice"]).Choices);
    }

    [Fact]
    public void TintSlidersSetTheColour()
    {
        ModMenuPage page = Start();

        SetColour(page, "tint", 240, 212, 128);
        AssertTint(1, 1, 1);
        SetColour(page, "tint", 120, 0, 255);
        // Each channel divides by the game's shade: 120/240 = 0.5, 0/212 = 0 and 255/128 ≈ 1.99,
        // so a tint can go above 1.
        AssertTint(0.5f, 0, 255f / 128);
    }

    [Fact]
    public void IntensityMultipliesTheTintPerChannel()
    {
        ModMenuPage page = Start();

        SetColour(page, "tint", 240, 212, 128);
        SetColour(page, "int", 2, 0, 3);
        // The tint sliders equal the game's shade, so the base tint is 1, which the intensities 2,
        // 0 and 3 then scale.
        AssertTint(2, 0, 3);
    }

    [Fact]
    public void RainbowCyclesHueOverItsDuration()
    {
        ModMenuPage page = Start();

        Set(page, "gradient_choice", "rainbow");
        Set(page, "rainbow_duration", 1);
        Tick(20);
        // Pure green is hue 120, a third of the one-second cycle, so 20 ticks make a third of a
        // second.
        AssertTint(0, 255f / 212, 0);
        // Tick 20 of a two-second cycle is hue 60, yellow.
        Set(page, "rainbow_duration", 2);
        // No ticks run between the two renders, so the hue is worked out from the tick count and
        // the current duration at render time.
        AssertTint(255f / 240, 255f / 212, 0);
    }

    [Fact]
    public void CustomGradientLerpsByTickAndStartsOver()
    {
        ModMenuPage page = Start("""{ "sunset": [ { "r": 255, "g": 0, "b": 0, "t": 0 }, { "r": 0, "g": 0, "b": 255, "t": 100 } ] }""");

        Assert.Equal(["none", "rainbow", "sunset"], ((ChoiceOption)page.Options["gradient_choice"]).Choices);
        Set(page, "gradient_choice", "sunset");
        Tick(25);
        // At tick 25 of 100, red is 255 × 0.75 = 191.25 and blue is 255 × 0.25 = 63.75, each
        // divided by the game's shade.
        AssertTint(191.25f / 240, 0, 63.75f / 128);
        Tick(75);
        // Tick 100 gives the first stop's pure red again rather than the last stop's blue.
        AssertTint(255f / 240, 0, 0);
    }

    [Fact]
    public void BrokenGradientsFileIsLoggedKeptAndIgnored()
    {
        TextWriter standardOutput = Console.Out;
        StringWriter log = new();
        // The console is redirected only while the mod loads, to capture its log, and is restored
        // before the asserts.
        Console.SetOut(log);
        ModMenuPage page = Start("{ broken");
        Console.SetOut(standardOutput);

        Assert.Contains($"could not read {GradientsPath}", log.ToString());
        Assert.Equal("{ broken", File.ReadAllText(GradientsPath + ".broken"));
        // Only the built-in choices remain, because no gradient is read from the broken file.
        Assert.Equal(["none", "rainbow"], ((ChoiceOption)page.Options["gradient_choice"]).Choices);
    }
}
