// The start: does the mod loader's and the game's part around the plug-in, then prints what a
// player would see of it.
using System;
using System.IO;
using StandIn;
using UnityEngine;

// Builds the host game's scene and loads the plug-in assembly from beside the program, then sends
// the scene objects their start-up messages and prints the menu track, version text,
// post-processed store page and the 52 Elrodor scrap and enemy tables.
var host = HostGame.Create();
HostGame.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "CyvaTix.dll"));

host.gameNetworkManager.gameObject.SendMessage("Start");
host.menu.gameObject.SendMessage("Start");
// Activating the terminal wakes its components: Awake once, then OnEnable for each enabled one.
host.terminal.gameObject.SetActive(true);
host.startOfRound.gameObject.SendMessage("Start");

Console.WriteLine("Menu track: " + host.menu.GetComponent<AudioSource>().clip.name);
Console.WriteLine("Version text: " + host.menu.versionNumberText.text);
Console.WriteLine("Store page:");
Console.WriteLine(host.terminal.TextPostProcess(host.storePage.displayText, host.storePage));
Console.WriteLine("52 Elrodor scrap:");
foreach (var scrap in host.elrodor.spawnableScrap)
{
    Console.WriteLine($"  {scrap.spawnableItem.itemName} (rarity {scrap.rarity})");
}
Console.WriteLine("52 Elrodor enemies:");
foreach (var enemy in host.elrodor.Enemies)
{
    Console.WriteLine($"  {enemy.enemyType.enemyName} (rarity {enemy.rarity})");
}
// With no override enemy set, the null-conditional yields null and the line ends after the colon.
Console.WriteLine("52 Elrodor special override enemy: " + host.elrodor.specialEnemyRarity.overrideEnemy?.enemyName);
