using System;
using System.IO;
using CyvaTix;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyvaTix.Tests;

/// <summary>
/// The plug-in, loaded once per process through the mod loader's path (patching twice would run
/// every patch twice). Each test then loads a fresh scene of the game's objects with NewHost.
/// </summary>
public static class LoadedPlugin
{
    public static readonly string LoadLog;

    static LoadedPlugin()
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            HostGame.Create();
            HostGame.LoadPlugin(typeof(Plugin).Assembly.Location);
        }
        finally
        {
            Console.SetOut(console);
        }
        LoadLog = log.ToString();
    }

    public static HostGame NewHost(int playerCount = 4)
    {
        _ = LoadLog;
        return HostGame.Create(playerCount);
    }
}
