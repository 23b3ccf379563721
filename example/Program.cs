// Plays Unity's part for ContentUI: a frame each 20 ms, and each line typed clicks the visible button
// with that label or name once no loading runs. The first argument is the StreamingAssets folder.
using UnityEngine;

Application.streamingAssetsPath = Path.GetFullPath(args.Length > 0 ? args[0] : "StreamingAssets");
var player = new Player(Console.Out);
var lines = new System.Collections.Concurrent.BlockingCollection<string>();
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;)
    {
        lines.Add(line.Trim());
    }
    lines.CompleteAdding();
}) { IsBackground = true }.Start();
while (player.Busy || !lines.IsCompleted)
{
    if (!player.Busy && lines.TryTake(out var typed) && !player.Click(typed))
    {
        Console.WriteLine($"No visible button \"{typed}\".");
    }
    Thread.Sleep(20);
    player.Frame();
}
