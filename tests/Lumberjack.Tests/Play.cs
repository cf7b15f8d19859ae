// One world for every test: the mod keeps its state in statics, as it does in the game, so the
// tests play in the example host's world one after another, each in a save of its own.
using System;
using System.IO;
using System.Linq;
using MelonLoader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Play
{
    public static readonly World W = new(Path.Combine(Path.GetTempPath(), "lj-tests-" + Guid.NewGuid().ToString("N")));
    private static int _saves;

    public static MelonPreferences_Entry<T> Pref<T>(string id, T value, string category = "Lumberjack") =>
        MelonPreferences.CreateCategory(category).CreateEntry(id, value);

    /// <summary>Loads a new save (leaving the last one), with empty pockets, at the origin.</summary>
    public static string Fresh()
    {
        string save = "save" + ++_saves;
        W.Load(save);
        foreach (var s in W.Inventory.Slots) s.ItemInstance = null;
        W.Inventory.EquippedIndex = -1;
        W.Walk(Vector3.zero);
        W.LookAt(new Vector3(0, 1.7f, -10));
        W.Frame();
        return save;
    }

    public static bool Shows(string text) => GUI.Drawn.Any(t => t.Contains(text));

    public static Transform[] Named(string name) =>
        UnityEngine.Object.FindObjectsOfType<BoxCollider>().Where(b => b.name == name).Select(b => b.transform).ToArray();

    public static int Count(string id) => W.Inventory.Slots.Where(s => s.ItemInstance?.ID == id).Sum(s => s.Quantity);

    /// <summary>Takes the tool and brings tree n down with it, then waits for the log pile.</summary>
    public static void Fell(int n, string tool = "lj_axe")
    {
        W.Buy(tool);
        W.Equip(tool);
        W.GoTo(n);
        W.Frame();
        if (tool == "lj_axe") for (int i = 0; i < Pref("AxeHits", 6).Value; i++) W.Click();
        else W.Hold(Pref("SawSeconds", 3f).Value + 0.2f);
        Assert.False(W.Standing(n));
        W.Inventory.EquippedIndex = -1;
        W.Run(6);
    }

    public static string Data(string save) =>
        File.ReadAllText(Path.Combine(W.Saves, save, "ModData", "FybCommon.json"));
}
