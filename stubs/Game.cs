// Stand-in for the game's start-up: its main class, mod-init hook chain, helpers and slugcat names.
using System;
using System.IO;

public class RainWorld
{
    public Options options = new();

    public RainWorld() => RWCustom.Custom.rainWorld = this;

    /// <summary>Mod init, called by the host: runs the hooks around the game's own (empty) init.</summary>
    public void OnModsInit() => On.RainWorld.Run(this, self => { });

    public static object LoadSetupValues(bool distributionBuild) => null;

    public class Options
    {
        public UnityEngine.Vector2 ScreenSize = new(1366, 768);
    }
}

public class SlugcatStats
{
    public class Name
    {
        public static readonly Name White = new("White");
        readonly string value;
        public Name(string value) => this.value = value;
        public override string ToString() => value;
    }
}

namespace RWCustom
{
    public static class Custom
    {
        public static RainWorld rainWorld;

        /// <summary>The folder the game was started in.</summary>
        public static string RootFolderDirectory() => Directory.GetCurrentDirectory();

        public static string GetFont() => "font";
    }
}

namespace On
{
    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);

        public static event hook_OnModsInit OnModsInit;

        /// <summary>Calls the hooks as a chain: the last one added runs first and gets the next as orig.</summary>
        internal static void Run(global::RainWorld self, orig_OnModsInit original)
        {
            var next = original;
            foreach (hook_OnModsInit hook in OnModsInit?.GetInvocationList() ?? new Delegate[0])
            {
                var inner = next;
                next = s => hook(inner, s);
            }
            next(self);
        }
    }
}
