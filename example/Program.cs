// The host's part: starts the plug-in as the loader and the game would, then runs about 60 frames a
// second. Keys come from standard input, one a frame: a space presses Space, a tab holds Tab.
using System.Collections.Concurrent;
using System.Diagnostics;
using BackgroundBaking;
using UnityEngine;

Directory.SetCurrentDirectory(args[0]);
var game = new RainWorld();
var plugin = new Plugin();
plugin.OnEnable();
game.OnModsInit();

var keys = new ConcurrentQueue<int>();
var inputEnded = false;
new Thread(() =>
{
    for (int c; (c = Console.In.Read()) >= 0;)
        keys.Enqueue(c);
    Volatile.Write(ref inputEnded, true);
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
string shown = "";
for (long frame = 1; !Application.quitRequested && !(Volatile.Read(ref inputEnded) && keys.IsEmpty && MonoBehaviour.Running == 0); frame++)
{
    Input.pressed.Clear();
    Input.held.Clear();
    if (keys.TryDequeue(out var key) && key == ' ')
        Input.pressed.Add(KeyCode.Space);
    else if (key == '\t')
        Input.held.Add(KeyCode.Tab);
    plugin.Update();
    MonoBehaviour.Step();
    var text = BakeCoroutine.label?.text ?? "";
    if (text != shown && text != "")
        Console.WriteLine(text);
    shown = text;
    Thread.Sleep((int)Math.Max(0, frame * 1000 / 60 - clock.ElapsedMilliseconds));
}
