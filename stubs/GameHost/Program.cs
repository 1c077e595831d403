// Stand-in for the game and its mod loader: loads the mod, then plays the game's part from commands
// on standard input (the mod menu, fixed updates and the tentacle's rendering).
using System;
using MioGame;
using MioModdingApi;
using On.MioGame;
using On.MioGame.GlobalFunctions.game;

// Reads commands until input ends, splitting each line into at most three words so a set value may
// keep its spaces; each tick command runs fixed_update on a fresh Game.
ColorMio.ColorMio mod = new();
mod.Initialize();
ModMenuPage page = ModMenu.Pages[mod];
Shader.Tentacle_consts consts = new();

while (Console.ReadLine() is string line)
{
    string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    switch (words)
    {
        case ["menu"]:
            Console.WriteLine(page.Title);
            foreach (MenuOption option in page.Options.Values)
            {
                string choices = option is ChoiceOption choice ? $" ({string.Join(", ", choice.Choices)})" : "";
                Console.WriteLine($"  {option.Id}: {option.Title} = {option}{choices}");
            }
            break;
        case ["set", string id, string value]:
            if (!page.Options.TryGetValue(id, out MenuOption? chosen))
                Console.WriteLine($"no option {id}");
            else if (!chosen.TrySet(value))
                Console.WriteLine($"{id} has no value {value}");
            break;
        case ["tick", string count] when int.TryParse(count, out int ticks):
            unsafe
            {
                Game game = new();
                for (int i = 0; i < ticks; i++)
                    On_Game.fixed_update.Invoke(&game);
            }
            break;
        case ["render"]:
            unsafe
            {
                On_renderer.render_tentacle_2.Invoke(0, null, new(), new(), null, null, null, &consts);
            }
            Console.WriteLine(FormattableString.Invariant($"tint {consts.tint.x:0.###} {consts.tint.y:0.###} {consts.tint.z:0.###}"));
            break;
        default:
            Console.WriteLine("commands: menu, set ID VALUE, tick N, render");
            break;
    }
}
