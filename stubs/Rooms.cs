// Stand-in for the game's room preparing: it walks the same steps (a node of a creature at a time,
// over the pathing creatures) with a short sleep for each step's work, and writes plain data made
// from the room's name.
using System.Linq;
using System.Threading;

public class Room
{
    public AbstractRoom abstractRoom;
    public AImap aimap;

    public Room(object game, World world, AbstractRoom abstractRoom)
    {
        this.abstractRoom = abstractRoom;
        aimap = new AImap { room = this };
    }
}

public class AImap
{
    public Room room;
}

public static class StaticWorld
{
    public static string[] preBakedPathingCreatures = Enumerable.Range(0, 20).Select(i => "creature" + i).ToArray();
}

public class RoomPreparer
{
    readonly Room room;
    public bool done, failed;
    public AIdataPreprocessor aiDataPreprocessor;

    public RoomPreparer(Room room, bool shortcutsOnly, bool falseBake) => this.room = room;

    /// <summary>One step: the first makes the preprocessor, each later one processes a node.</summary>
    public void Update()
    {
        Thread.Sleep(1);
        if (aiDataPreprocessor == null)
            aiDataPreprocessor = new AIdataPreprocessor(room.aimap);
        else
            done = aiDataPreprocessor.Update();
    }

    public int[] ReturnRoomConnectivity() => Enumerable.Range(0, AIdataPreprocessor.NodesRelevantToCreature(room, null)).ToArray();
}

public class AIdataPreprocessor
{
    public AImap aiMap;
    public int currentCreatureIndex, currentNode;

    public AIdataPreprocessor(AImap aiMap) => this.aiMap = aiMap;

    /// <summary>Moves to the next node of the current creature, after its last to the next creature;
    /// true once the last creature is done.</summary>
    public bool Update()
    {
        if (++currentNode >= NodesRelevantToCreature(aiMap.room, StaticWorld.preBakedPathingCreatures[currentCreatureIndex]))
        {
            currentNode = 0;
            currentCreatureIndex++;
        }
        return currentCreatureIndex == StaticWorld.preBakedPathingCreatures.Length;
    }

    /// <summary>2 to 6 nodes, by the length of the room's name.</summary>
    public static int NodesRelevantToCreature(Room room, string creature) => 2 + room.abstractRoom.name.Length % 5;
}

public static class RoomPreprocessor
{
    public static string ConnMapToString(int generation, int[] nodes) => generation + "|" + string.Join(",", nodes);

    public static string CompressAIMapsToString(AImap aimap) => "aimap " + aimap.room.abstractRoom.name + " " + aimap.room.abstractRoom.nodes.Length;
}
