/*
 * Loads one region's world through the game's WorldLoader inside a Unity coroutine, then reruns
 * room preprocessing for each room whose stored generation is older than the world's, or for every
 * room when forced. It writes the new connectivity and AI map lines back into each room's text
 * file. The constructor finds the region, creates the shared on-screen label once, sets the static
 * Singleton and starts Bake on the plugin. Singleton returns to null when baking ends or the
 * region is missing, and that is the signal callers poll for. Bake works through the queued rooms
 * front first, and UpdateText turns that queue into a percentage and a smoothed time estimate.
 */
using RWCustom;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BackgroundBaking;

public class BakeCoroutine
{
    /// <summary>
    /// One queued room: the room and its preparer, the room file's lines to rewrite, and the
    /// generation to stamp into them.
    /// </summary>
    public class BakeData
    {
        public RoomPreparer roomPreparer;
        public AbstractRoom abstractRoom;
        public Room room;
        public string[] levelText;
        public int generation;
    }
    /// <summary>
    /// Non-null only while a bake is running, so a caller can wait for it to return to null before
    /// starting the next region.
    /// </summary>
    public static BakeCoroutine Singleton;
    /// <summary>
    /// Static so it is created once and reused by every later instance.
    /// </summary>
    public static FLabel label;
    private WorldLoader worldLoader;
    private readonly float maxTimePerFrame;
    private readonly bool forceBakeAll;
    private readonly string regionName;
    List<BakeData> bakes = new List<BakeData>();
    List<string> finishedRooms = new List<string>();

    /// <summary>
    /// The default budget of 1/180 s is about 5.6 ms of work before the coroutine yields a frame.
    /// </summary>
    public BakeCoroutine(SlugcatStats.Name name, string regionName, bool forceBakeAll, float maxTimePerFrame = 1f / 180)
    {
        this.maxTimePerFrame = maxTimePerFrame;
        this.forceBakeAll = forceBakeAll;
        this.regionName = regionName;
        // Each matching region replaces worldLoader, so the last match is the one used.
        foreach (var r in Region.LoadAllRegions(name))
        {
            if (r.name == regionName)
                worldLoader = new WorldLoader(null, name, false, regionName, r, RainWorld.LoadSetupValues(true));
        }

        if (label == null)
        {
            label = new FLabel(Custom.GetFont(), "")
            {
                anchorX = 0,
                anchorY = 1
            };
            label.scale = 1.05f;
            label.SetPosition(20, RWCustom.Custom.rainWorld.options.ScreenSize.y - 20);
            Futile.stage.AddChild(label);
        }
        if (worldLoader == null)
        {
            label.text = "Cant find region of name " + regionName;
            UnityEngine.Debug.Log("[BackgroundBaking] Cant find region of name " + regionName);
            Singleton = null;
        }
        else
        {
            Singleton = this;
            Plugin.Instance.StartCoroutine(Bake());
            UnityEngine.Debug.Log("[BackgroundBaking] setup bake");
        }
    }

    IEnumerator Bake()
    {
        label.text = "setup bake for " + regionName;
        yield return new WaitForSeconds(4);
        worldLoader.NextActivity();
        DateTime startLoadingWorld = DateTime.Now;
        DateTime loadingLast = DateTime.Now;
        while (!worldLoader.Finished)
        {
            worldLoader.Update();
            // The time is checked only after each update, so a single long update can run past the
            // budget before the yield.
            if ((DateTime.Now - loadingLast).TotalSeconds > maxTimePerFrame)
            {
                loadingLast = DateTime.Now;
                label.text = $"loading world {regionName}, spent time:{(int)(DateTime.Now - startLoadingWorld).TotalSeconds}";
                yield return null;
            }
        }
        var world = worldLoader.ReturnWorld();
        for (int r = 0; r < worldLoader.roomAdder.Count; r++)
        {
            // The same index r is used for roomAdder and abstractRooms, so the two lists are read
            // in parallel.
            string[] roomText = File.ReadAllLines(WorldLoader.FindRoomFile(worldLoader.roomAdder[r][0], false, ".txt"));
            if (int.Parse(roomText[9].Split('|')[0], NumberStyles.Any, CultureInfo.InvariantCulture) < world.preProcessingGeneration || forceBakeAll)
            {
                var newBake = new BakeData()
                {
                    abstractRoom = worldLoader.abstractRooms[r],
                    levelText = roomText,
                    generation = world.preProcessingGeneration
                };
                newBake.room = new Room(null, world, newBake.abstractRoom);
                newBake.roomPreparer = new RoomPreparer(newBake.room, false, false);
                bakes.Add(newBake);
            }
        }
        UnityEngine.Debug.Log($"[BackgroundBaking]Start bake {bakes.Count} rooms");
        // Stored as a float so that the division in UpdateText is not integer division.
        startRoomCount = bakes.Count;
        DateTime last = DateTime.Now;
        DateTime start = DateTime.Now;
        while (bakes.Count > 0)
        {
            BakeData bakedata = bakes[0];
            if (!bakedata.roomPreparer.done)
            {
                bakedata.roomPreparer.Update();
                if ((DateTime.Now - last).TotalSeconds > maxTimePerFrame)
                {
                    yield return null;
                    // Passes the time up to the previous yield, not up to now.
                    UpdateText((float)(last - start).TotalSeconds);
                    last = DateTime.Now;
                }
            }
            else
            {
                UnityEngine.Debug.Log($"[BackgroundBaking]Room {bakedata.abstractRoom.name} bake finished, failed:{bakedata.roomPreparer.failed}");
                finishedRooms.Add(bakedata.abstractRoom.name + " finished\n");

                bakedata.abstractRoom.InitNodes(bakedata.roomPreparer.ReturnRoomConnectivity(), bakedata.levelText[1]);
                bakedata.levelText[9] = RoomPreprocessor.ConnMapToString(bakedata.generation, bakedata.abstractRoom.nodes);
                bakedata.levelText[10] = RoomPreprocessor.CompressAIMapsToString(bakedata.room.aimap);
                File.WriteAllLines(WorldLoader.FindRoomFile(bakedata.abstractRoom.name, false, ".txt"), bakedata.levelText);
                // The room is removed only after its file is written, so bakes[0] stays the room
                // shown in progress text until then.
                bakes.RemoveAt(0);
            }
            // Holding Tab quits the game, but it is checked only inside this baking loop.
            if (UnityEngine.Input.GetKey(KeyCode.Tab))
            {
                UnityEngine.Application.Quit();
            }
            updateCount++;
        }
        label.text = $"baking finished, spent seconds:{(int)(DateTime.Now - start).TotalSeconds}";
        // Clearing this releases the caller that waits on Singleton.
        Singleton = null;
    }

    private int updateCount;
    private float startRoomCount;
    private float expectTime = 0;
    void UpdateText(float currentSpentTime)
    {
        float percent = 0;
        percent += finishedRooms.Count;//one room count 1 unit progress
        foreach (var bake in bakes)
        {
            if (bake.roomPreparer.aiDataPreprocessor != null)
            {
                if (bake.roomPreparer.aiDataPreprocessor.currentCreatureIndex > -1)
                {
                    // Each finished creature index adds 1/20 of a room, and node progress within
                    // the current creature adds up to 0.05 more. For example, creature 4 at node
                    // 50 of 200 gives 0.2 + 0.0125 = 0.2125.
                    percent += (float)bake.roomPreparer.aiDataPreprocessor.currentCreatureIndex / 20;
                    if (bake.roomPreparer.aiDataPreprocessor.currentCreatureIndex < StaticWorld.preBakedPathingCreatures.Count())
                        percent += 0.05f * ((float)bake.roomPreparer.aiDataPreprocessor.currentNode / AIdataPreprocessor.NodesRelevantToCreature(bake.roomPreparer.aiDataPreprocessor.aiMap.room, StaticWorld.preBakedPathingCreatures[bake.roomPreparer.aiDataPreprocessor.currentCreatureIndex]));
                }
            }
        }

        // The start count is the denominator: 3 finished rooms out of 10 gives 0.3.
        percent /= startRoomCount;

        string finishPercent= string.Format("{0:F2}", percent * 100);
        float expectSpeed = percent / currentSpentTime;
        // This skips a zero rate and an infinite rate from zero elapsed time.
        if (expectSpeed != 0 && currentSpentTime != 0)
        {
            // For example, 0.3 done after 60 s is 0.005 per second, which leaves 0.7 / 0.005 = 140
            // s.
            float time = (1 - percent) / expectSpeed;
            // Each update moves the estimate only 0.1% toward the new value, starting from 0, so
            // it climbs slowly and smooths out jumps.
            expectTime = Mathf.Lerp(expectTime, time, 0.001f);
        }
        StringBuilder text = new StringBuilder($"updates: {updateCount}; {finishPercent}% finish\n");
        text.AppendLine($"spent time:{(int)currentSpentTime}   expect another {(int)expectTime} seconds\n");
        // Dashes are shown until the preparer has an AI data preprocessor.
        if (bakes.Count > 0)
            text.Append("current baking: " + bakes[0].abstractRoom.name + " node" + (bakes[0].roomPreparer.aiDataPreprocessor == null ? "-" : bakes[0].roomPreparer.aiDataPreprocessor.currentNode.ToString()) + "  creature" + (bakes[0].roomPreparer.aiDataPreprocessor == null ? "-" : bakes[0].roomPreparer.aiDataPreprocessor.currentCreatureIndex.ToString()));

        label.text = text.ToString();
        label.MoveToFront();
    }
}
