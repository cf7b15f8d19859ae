// The start: loads the mod into a small world and plays it from commands typed one a line.
// Usage: dotnet run --project examples/ExampleHost -- <saves folder>
using System;
using System.Linq;
using MelonLoader;
using UnityEngine;

var world = new World(args.Length > 0 ? args[0] : "saves");
// Count of notifications already printed, so that after each command only the ones it added are
// printed.
int shown = 0;
string line;
while ((line = Console.ReadLine()) != null)
{
    // Splits the line on runs of spaces. A blank line gives no words and is skipped, so a[0] below
    // always exists.
    string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (a.Length == 0) continue;
    // Parses word i with the invariant culture, so "1.5" reads the same on any locale. A missing
    // word throws IndexOutOfRangeException, which nothing here catches.
    float F(int i) => float.Parse(a[i], System.Globalization.CultureInfo.InvariantCulture);
    switch (a[0])
    {
        case "load": world.Load(a[1]); break;
        case "menu": world.Menu(); break;
        case "save": world.SaveGame.Save(); world.Frame(); break;
        // Case guards are tried in order. "look tree 2" lands here and aims 1.2 above tree 2's
        // base, while "look 1 2 3" falls through to the next case.
        case "look" when a[1] == "tree": world.LookAt(World.TreeAt[int.Parse(a[2])] + Vector3.up * 1.2f); world.Frame(); break;
        case "look": world.LookAt(new Vector3(F(1), F(2), F(3))); world.Frame(); break;
        case "goto": world.GoTo(int.Parse(a[1])); world.Frame(); break;
        case "walk": world.Walk(new Vector3(F(1), 0, F(2))); world.Frame(); break;
        case "click": world.Click(); break;
        case "hold": world.Hold(F(1)); break;
        // The key is always the last word, and alt counts only as the second of three or more
        // words. So "key alt r" holds LeftAlt while pressing R, and "key r" presses R alone. Key
        // names ignore case.
        case "key": world.Key(Enum.Parse<KeyCode>(a[^1], true), a.Length > 2 && a[1] == "alt"); break;
        case "equip": Console.WriteLine(world.Equip(a[1]) ? "holding " + a[1] : "not in the inventory"); world.Frame(); break;
        case "buy": var l = world.Buy(a[1]); Console.WriteLine(l != null ? $"bought {l.Item.Name} for ${l.Price:0}" : "not sold"); break;
        case "wait": world.Run(F(1)); break;
        case "shop":
            foreach (var s in world.Shops) Console.WriteLine(s.ShopName + ": " + string.Join(", ", s.Listings.Select(x => $"{x.Item.Name} ${x.Price:0}")));
            break;
        case "inv":
            Console.WriteLine(string.Join(", ", world.Inventory.Slots.Where(s => s.ItemInstance != null).Select(s => $"{s.ItemInstance.ID} x{s.Quantity}")));
            break;
        case "trees":
            for (int i = 0; i < World.TreeAt.Length; i++) Console.WriteLine($"tree {i} at {World.TreeAt[i]}: {(world.Standing(i) ? "standing" : "felled")}");
            break;
        case "piles": foreach (var p in world.Piles) Console.WriteLine("log pile at " + p.position); break;
        case "quit": return;
        default: Console.WriteLine("load NAME | menu | save | look X Y Z | look tree N | goto N | walk X Z | click | hold S | key [alt] K | equip ID | buy ID | wait S | shop | inv | trees | piles | quit"); break;
    }
    // Distinct prints a text drawn twice in one frame only once, as with the hint, which
    // FortifyApi.Hint draws first as a shadow and then in white. Drawn is cleared afterwards so
    // the next command starts empty.
    foreach (string t in GUI.Drawn.Distinct()) Console.WriteLine("  screen: " + t);
    foreach (string n in world.Notes.Shown.Skip(shown)) Console.WriteLine("  notification: " + n);
    shown = world.Notes.Shown.Count;
    GUI.Drawn.Clear();
}
