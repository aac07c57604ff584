// Stand-in for the game's world loading, read from a plain layout in the game folder: each folder
// under World/ is a region, and each .txt file in it one of its rooms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class Region
{
    public string name;

    public static Region[] LoadAllRegions(SlugcatStats.Name storyIndex) =>
        Directory.GetDirectories(WorldLoader.WorldFolder).Select(d => new Region { name = Path.GetFileName(d) }).ToArray();
}

public class World
{
    /// <summary>The generation that every world is baked with here.</summary>
    public int preProcessingGeneration = 5;
}

public class WorldLoader
{
    internal static string WorldFolder => Path.Combine(RWCustom.Custom.RootFolderDirectory(), "World");

    public List<string[]> roomAdder = new();
    public List<AbstractRoom> abstractRooms = new();
    readonly string worldName;
    string[] rooms;

    public WorldLoader(object game, SlugcatStats.Name playerCharacter, bool singleRoomWorld, string worldName, Region region, object setupValues) =>
        this.worldName = worldName;

    public bool Finished => rooms != null && abstractRooms.Count == rooms.Length;

    /// <summary>Starts loading: lists the region's rooms in name order.</summary>
    public void NextActivity() =>
        rooms = Directory.GetFiles(Path.Combine(WorldFolder, worldName), "*.txt").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal).ToArray();

    /// <summary>Loads the next room.</summary>
    public void Update()
    {
        var name = rooms[abstractRooms.Count];
        roomAdder.Add(new[] { name });
        abstractRooms.Add(new AbstractRoom(name));
    }

    public World ReturnWorld() => new();

    public static string FindRoomFile(string roomName, bool includeRootDirectory, string additionalEnding) =>
        Directory.GetDirectories(WorldFolder).Select(d => Path.Combine(d, roomName + additionalEnding)).FirstOrDefault(File.Exists);
}

public class AbstractRoom
{
    public string name;
    public int[] nodes;

    public AbstractRoom(string name) => this.name = name;

    public void InitNodes(int[] connectivity, string levelText) => nodes = connectivity;
}
