using BepInEx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BackgroundBaking;

//the file must be named "BackgroundBakingSetup.txt" and placed in the game's root folder
//each line of content must contain format like "regionAcronym_slugcat_forceBakeAll"
//when the game is running, press space to start baking
[BepInPlugin("backgroundbaking", "BackgroundBaking", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Set after the first mod init so the setup file is read only once, even if mod init runs
    /// again.
    /// </summary>
    static bool loaded;
    public static Plugin Instance { get; private set; }

    public void OnEnable()
    {
        // Hooking mod init lets the setup file be read after the game has set up its root folder
        // and slugcat names.
        On.RainWorld.OnModsInit += RainWorld_OnModsInit;
        Instance = this;
    }

    public void Update()
    {
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Space))
            if (!baking && BakeCoroutine.Singleton == null && regionsToBake != null && currentBakeIndex < regionsToBake.Count)
                StartCoroutine(StartBake());
    }

    /// <summary>
    /// The three lists are parallel: entry i of each describes one setup line, and this index walks
    /// them together.
    /// </summary>
    static int currentBakeIndex = 0;
    /// <summary>True while StartBake walks the regions, five-second pauses included.</summary>
    static bool baking;
    static List<string> regionsToBake;
    static List<SlugcatStats.Name> namesToBake;
    static List<bool> forceBakeAlls;
    private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
    {
        orig(self);
        if (loaded) return;
        try
        {
            var path= RWCustom.Custom.RootFolderDirectory() + Path.DirectorySeparatorChar + "BackgroundBakingSetup.txt";
            UnityEngine.Debug.Log("[BackgroundBaking]"+path);
            if (File.Exists(path))
            {
                var lines = File.ReadAllLines(path);
                regionsToBake = new List<string>();
                namesToBake = new List<SlugcatStats.Name>();
                forceBakeAlls = new List<bool>();
                for (int i = 0; i < lines.Length; i++)
                {
                    var line = lines[i];
                    // Empty lines are skipped; a line with more than three parts adds nothing yet
                    // still logs the previous entry, or throws if none exists.
                    if (string.IsNullOrEmpty(line)) continue;
                    var split = line.Split('_');
                    if (split.Length == 1)//e.g "SU"
                    {
                        regionsToBake.Add(split[0]);
                        namesToBake.Add(SlugcatStats.Name.White);
                        forceBakeAlls.Add(false);
                    }
                    else if (split.Length == 2)//e.g "SU_Artificer"
                    {
                        regionsToBake.Add(split[0]);
                        namesToBake.Add(new SlugcatStats.Name(split[1]));
                        forceBakeAlls.Add(false);
                    }
                    else if (split.Length == 3)//e.g "SU_Artificer_true
                    {
                        // An invalid boolean throws here, before anything of this line is added, and
                        // the catch below drops this line and every line after it.
                        forceBakeAlls.Add(bool.Parse(split[2]));
                        regionsToBake.Add(split[0]);
                        namesToBake.Add(new SlugcatStats.Name(split[1]));
                    }
                    UnityEngine.Debug.Log(string.Format("[BackgroundBaking] new bake setting: {0},{1},{2}", regionsToBake.Last(), namesToBake.Last(), forceBakeAlls.Last()));
                }
            }
        }
        catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
        loaded = true;
    }

    IEnumerator StartBake()
    {
        baking = true;
        while (currentBakeIndex < regionsToBake.Count)
        {
            new BakeCoroutine(namesToBake[currentBakeIndex], regionsToBake[currentBakeIndex], forceBakeAlls[currentBakeIndex]);
            while (BakeCoroutine.Singleton != null)
                yield return null;

            // The last label text stays visible for five seconds before the next region starts.
            yield return new UnityEngine.WaitForSeconds(5);//wait a bit for the removal of the text on the screen
            BakeCoroutine.label.text = "";
            currentBakeIndex++;
        }
        baking = false;
    }
}
