// Plays the host's part and no more: BepInEx starts the plug-in, the game initialises its mods,
// continues a story session from a save and moves the player through the listed subregions.
// Usage: <REGION> <slugcat> <cycle> <subregion>[=<alternate name>]...
using System;
using System.IO;
using System.Linq;
using RWCustom;
using UltrakillTitles;

// The mod folders: the plug-in's own (its build output, where Atlases/ is copied) and the
// current one, where a user keeps World/<REGION>/ultrakillsubtext[-<slugcat>].txt.
AssetManager.modFolders.Add(AppContext.BaseDirectory);
AssetManager.modFolders.Add(Directory.GetCurrentDirectory());

new Ultrachilling().OnEnable();

Custom.rainWorld = new RainWorld();
Custom.rainWorld.OnModsInit();
FFont font = Futile.atlasManager.GetFontWithName("vcrosdmono");
Console.WriteLine("font vcrosdmono: " + (font._charInfosByID.Count - 1) + " glyphs, line height " + font._lineHeight);

SlugcatStats.Name slugcat = new SlugcatStats.Name(args[1]);
StoryGameSession session = new StoryGameSession();
session.saveState.cycleNumber = int.Parse(args[2]);
session.saveState.saveStateNumber = slugcat;
RainWorldGame game = new RainWorldGame { session = session };
game.manager.menuSetup.startGameCondition = ProcessManager.MenuSetup.StoryGameInitCondition.Load;
// Index 0 is the region's part outside any named subregion; the first listed is the display name.
Region region = new Region { name = args[0] };
foreach (string[] names in args.Skip(3).Select(arg => arg.Split('=', 2)).Prepend(new[] { "" }))
{
    region.subRegions.Add(names[0]);
    region.altSubRegions.Add(names.Length > 1 ? names[1] : null);
}
Player player = new Player { room = new Room { world = new World { region = region }, game = game }, SlugCatClass = slugcat };
HUD.HUD hud = new HUD.HUD(new[] { new FContainer(), new FContainer() }, Custom.rainWorld, player);
hud.InitSinglePlayerHud(new RoomCamera());

for (int i = 1; i < region.subRegions.Count; i++)
{
    Console.WriteLine("enters " + region.subRegions[i]);
    player.room.subregionIndex = i;
    string shown = "";
    bool cardShown = false;
    // Until the labels are empty again, or at most 1000 ticks when no card shows.
    for (int tick = 1; tick <= 1000; tick++)
    {
        hud.Update();
        hud.Draw(1f);
        foreach (string message in hud.textPrompt.messages)
        {
            Console.WriteLine("  tick " + tick + ", the game's text: " + message);
        }
        hud.textPrompt.messages.Clear();
        FLabel[] labels = hud.fContainers[1].children.ToArray();
        string now = string.Join(" ", labels.Select(label => "\"" + label.text + "\"")) + " alpha " + labels[0].alpha.ToString("0.0");
        if (now != shown)
        {
            Console.WriteLine("  tick " + tick + ": " + now);
            shown = now;
        }
        cardShown |= labels[0].text != "";
        if (cardShown && labels.All(label => label.text == ""))
        {
            break;
        }
    }
    Console.WriteLine("  sounds played: " + hud.soundsPlayed.Count);
}
