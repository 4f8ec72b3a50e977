// One run of the plugin in the example's scene: the config in a temporary folder, the game's static
// state reset, and what the frames print read back. Tests share static state: they run one at a time.
using System;
using System.IO;
using System.Reflection;
using BuilderToolkit;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Run : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly StringWriter _printed = new StringWriter();
    private readonly TextWriter _console = System.Console.Out;
    public readonly Scene Scene;

    /// <summary>Loads the plugin with these lines in its .cfg file, as a player would have edited it.</summary>
    public Run(string cfg = "")
    {
        BepInEx.Paths.ConfigPath = _folder;
        File.WriteAllText(CfgPath, cfg);
        Collider.all.Clear();
        BaseAI.m_enemies.Clear();
        Location.m_noBuildZones.Clear();
        PrivateArea.m_wards.Clear();
        Chat.instance = null;
        Console.m_visible = Menu.m_visible = TextInput.m_visible = InventoryGui.m_visible = StoreGui.m_visible = Minimap.m_open = false;
        ZInput.SetFrame(new KeyCode[0], Vector2.zero);
        PlacementTweaks.ResetOffsets();
        PlacementTweaks.GridIndex = -1;
        typeof(PlacementTweaks).GetField("_lastPieceName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        System.Console.SetOut(_printed);
        Scene = new Scene();
        Scene.Load();
    }

    public string CfgPath => Path.Combine(_folder, Plugin.ModGuid + ".cfg");
    public Player Player => Scene.Player;
    public Transform Ghost => Scene.Player.m_placementGhost.transform;
    public Transform Camera => Scene.Camera.transform;

    /// <summary>All that was printed since the last frame began.</summary>
    public string Printed => _printed.ToString();

    public string Frame(params KeyCode[] held) => Frame(Vector2.zero, held);

    /// <summary>Runs a frame and returns what it printed.</summary>
    public string Frame(Vector2 mouse, params KeyCode[] held)
    {
        _printed.GetStringBuilder().Clear();
        Scene.Frame(held, mouse);
        return Printed;
    }

    /// <summary>Runs frames with the key held in every other one, so that each is a press.</summary>
    public string Press(KeyCode key, int times)
    {
        var printed = "";
        for (var i = 0; i < times; i++) printed += Frame(key) + Frame();
        return printed;
    }

    public void Dispose()
    {
        Scene.Quit();
        System.Console.SetOut(_console);
        Directory.Delete(_folder, true);
    }
}
