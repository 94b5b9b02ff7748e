using System;
using System.IO;
using RWCustom;
using UltrakillTitles;
using Xunit;

// The hooks are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Plays the host's part once for all tests: lists the mod folders, starts the plug-in as
    // BepInEx does and runs the game's mod init twice.
    internal static class Host
    {
        public static readonly Ultrachilling Plugin = new Ultrachilling();
        // A mod folder of the tests' own, for region files and font configs.
        public static readonly string ModFolder = Directory.CreateTempSubdirectory("ultrakill").FullName;

        static Host()
        {
            AssetManager.modFolders.Add(AppContext.BaseDirectory);
            AssetManager.modFolders.Add(ModFolder);
            Custom.rainWorld = new RainWorld();
            Plugin.OnEnable();
            Custom.rainWorld.OnModsInit();
            Custom.rainWorld.OnModsInit();
        }

        public static void WriteFile(string path, string text)
        {
            string file = Path.Combine(ModFolder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        // A player in a story session in the region, outside any named subregion, and the HUD
        // that the game makes for it.
        public static HUD.HUD Hud(string region, string slugcat, int cycle, bool loaded, params string[] subRegions)
        {
            StoryGameSession session = new StoryGameSession();
            session.saveState.cycleNumber = cycle;
            session.saveState.saveStateNumber = new SlugcatStats.Name(slugcat);
            RainWorldGame game = new RainWorldGame { session = session };
            game.manager.menuSetup.startGameCondition = loaded ? ProcessManager.MenuSetup.StoryGameInitCondition.Load : ProcessManager.MenuSetup.StoryGameInitCondition.New;
            World world = new World { region = new Region { name = region } };
            world.region.subRegions.AddRange(subRegions);
            Player player = new Player { room = new Room { world = world, game = game }, SlugCatClass = new SlugcatStats.Name(slugcat) };
            HUD.HUD hud = new HUD.HUD(new[] { new FContainer(), new FContainer() }, Custom.rainWorld, player);
            hud.InitSinglePlayerHud(new RoomCamera());
            return hud;
        }

        public static void Tick(HUD.HUD hud, int ticks)
        {
            for (int i = 0; i < ticks; i++)
            {
                hud.Update();
            }
        }
    }
}
