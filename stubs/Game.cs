// Stand-in for the game's own classes that the plug-in calls: the game itself can't be had here,
// so each holds just what the plug-in reads, set by the host.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class RainWorld
{
    public Vector2 screenSize = new Vector2(1366f, 768f);
    public InGameTranslator inGameTranslator = new InGameTranslator();
    public bool ExpeditionMode;

    // The game's own mod setup has nothing to do here; the hooks added to it run around it.
    public void OnModsInit()
    {
        On.RainWorld.Run(this, self => { });
    }
}

namespace RWCustom
{
    public static class Custom
    {
        public static RainWorld rainWorld;
    }
}

// The English translator: every text is already in its own language.
public class InGameTranslator
{
    public string Translate(string s)
    {
        return s;
    }
}

public static class AssetManager
{
    // The mod folders that the host lists, searched in order.
    public static List<string> modFolders = new List<string>();

    // The first mod folder that holds the path wins; a path no folder holds comes back as it is.
    public static string ResolveFilePath(string path)
    {
        foreach (string folder in modFolders)
        {
            string file = Path.Combine(folder, path);
            if (File.Exists(file))
            {
                return file;
            }
        }
        return path;
    }
}

public class SoundID
{
    public string value;

    public SoundID(string value, bool register)
    {
        this.value = value;
    }
}

public class SlugcatStats
{
    // Compared by its text, so a name made from text matches the static one.
    public record Name(string value)
    {
        public static readonly Name Red = new Name("Red");
    }
}

public static class RedsIllness
{
    // Red has 19 cycles in all, and the extra cycles that the save grants.
    public static int RedsCycles(int extraCycles)
    {
        return 19 + extraCycles;
    }
}

public class Player
{
    public Room room;
    public SlugcatStats.Name SlugCatClass;
}

public class Room
{
    public World world;
    public RainWorldGame game;
    // The index in world.region.subRegions of the subregion that the room is in.
    public int subregionIndex;
}

public class World
{
    public Region region;
}

public class Region
{
    public string name;
    public List<string> subRegions = new List<string>();
    public List<string> altSubRegions = new List<string>();
}

public class RoomCamera
{
}

public class ProcessManager
{
    public MenuSetup menuSetup = new MenuSetup();

    public class MenuSetup
    {
        public StoryGameInitCondition startGameCondition;

        public enum StoryGameInitCondition
        {
            New,
            Load
        }
    }
}

public class GameSession
{
}

public class StoryGameSession : GameSession
{
    public SaveState saveState = new SaveState();
}

public class SaveState
{
    public int cycleNumber;
    public SlugcatStats.Name saveStateNumber;
    public int redExtraCycles;
}

public class RainWorldGame
{
    public ProcessManager manager = new ProcessManager();
    public GameSession session;

    public bool IsStorySession => session is StoryGameSession;

    public StoryGameSession GetStorySession => session as StoryGameSession;
}
