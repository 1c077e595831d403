// Stand-in for the game's mod loader: the base class that every mod derives from.
using System;
using System.IO;

namespace MioModLoader;

public abstract class Mod
{
    /// <summary>
    /// Where every mod's config folder lies; a host or a test points it elsewhere.
    /// </summary>
    public static string ConfigRoot { get; set; } = "config";

    /// <summary>
    /// Called once by the mod loader after it has created the mod.
    /// </summary>
    public abstract void Initialize();

    public void LogMessage(string message)
    {
        Console.WriteLine(message);
    }

    public string GetModConfigPath()
    {
        return Path.Combine(ConfigRoot, GetType().Name);
    }
}
