// The start: does the Unity player's part. It loads StartMenuScene, then reads one command a line
// (a button's method name, "click ROW COL", "hover ROW COL" or "quit") and prints the screen after each.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

if (args.Length > 0)
{
    UnityEngine.Random.InitState(int.Parse(args[0]));
}
Scenes.Register();
SceneManager.LoadScene("StartMenuScene");
Host.Settle();
Console.Write(Scenes.Screen());
for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
{
    Scenes.Run(line);
    Console.Write(Scenes.Screen());
}
