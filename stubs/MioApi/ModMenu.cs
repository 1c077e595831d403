// Stand-in for the mod loader's in-game mod menu: it keeps each mod's options so that a host can
// show them and change them as the player does.
using System;
using System.Collections.Generic;
using MioModLoader;

namespace MioModdingApi;

public static class ModMenu
{
    public static Dictionary<Mod, ModMenuPage> Pages { get; } = new();

    public static ModMenuPage RegisterMod(Mod mod, string name, string title)
    {
        return Pages[mod] = new ModMenuPage(name, title);
    }
}

public class ModMenuPage(string name, string title)
{
    public string Name => name;
    public string Title => title;
    public OrderedDictionary<string, MenuOption> Options { get; } = new();

    public NumberOption RegisterNumber(string id, string title, int min, int max, int step, int initial, string description, string format)
    {
        NumberOption option = new(id, title, min, max, initial, format);
        Options[id] = option;
        return option;
    }

    public ChoiceOption RegisterChoice(string id, string title, IEnumerable<string> choices, int initialIndex, string description)
    {
        ChoiceOption option = new(id, title, [.. choices], initialIndex);
        Options[id] = option;
        return option;
    }
}

public abstract class MenuOption(string id, string title)
{
    public string Id => id;
    public string Title => title;

    /// <summary>
    /// Sets the option as the player does, raising Changed; a value the option does not offer
    /// gives false and changes nothing.
    /// </summary>
    public abstract bool TrySet(string value);
}

public class NumberOption(string id, string title, int min, int max, int initial, string format) : MenuOption(id, title)
{
    public int Value { get; private set; } = initial;
    public event Action<int>? Changed;

    public override bool TrySet(string value)
    {
        if (!int.TryParse(value, out int number) || number < min || number > max)
            return false;
        Value = number;
        Changed?.Invoke(number);
        return true;
    }

    public override string ToString() => string.Format(format, Value);
}

public class ChoiceOption(string id, string title, List<string> choices, int initialIndex) : MenuOption(id, title)
{
    private int index = initialIndex;

    public IReadOnlyList<string> Choices => choices;
    public string Value => choices[index];
    /// <summary>
    /// Gets the index of the chosen name.
    /// </summary>
    public event Action<int>? Changed;

    public override bool TrySet(string value)
    {
        int chosen = choices.IndexOf(value);
        if (chosen < 0)
            return false;
        index = chosen;
        Changed?.Invoke(chosen);
        return true;
    }

    public override string ToString() => Value;
}
