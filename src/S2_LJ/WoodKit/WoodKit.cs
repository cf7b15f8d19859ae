using System.Collections.Generic;
using UnityEngine;

namespace S2_LJ.WoodKit;

// The item catalog: the store and inventory know each item from this. Adding an item = one Add() call at init.
internal static class Catalog
{
    public static readonly List<ItemSpec> Items = new List<ItemSpec>();
    private static readonly Dictionary<string, ItemSpec> ById =
        new Dictionary<string, ItemSpec>(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Id lookups ignore case. Adding the same Id again replaces the lookup entry, but Items keeps
    /// both specs.
    /// </summary>
    public static void Add(ItemSpec s) { Items.Add(s); ById[s.Id] = s; }

    public static ItemSpec Get(string id)
    {
        // A null or empty id returns null.
        return !string.IsNullOrEmpty(id) && ById.TryGetValue(id, out var s) ? s : null;
    }

    // Builds the in-world model for every catalog item that still needs one.
    public static void BuildTemplates()
    {
        // Items that already have a template are skipped, so repeated calls are harmless. A
        // failing model is logged and the rest still build.
        foreach (var s in Items)
            if (s.Template == null && s.BuildModel != null)
                try
                {
                    s.Template = s.BuildModel();
                    // Templates without a parent are grouped under Models.Root.
                    if (s.Template != null && s.Template.transform.parent == null) s.Template.transform.SetParent(Models.Root, false);
                }
                catch (System.Exception e)
                {
                    Kit.Log?.Error("Couldn't build the " + s.Name + " model: " + e.Message);
                }
    }
}

// Canonical strings and keys for the modules.
internal static class Core
{
    internal const string PickupLabel = "Hold Right Click";
    public static MelonLoader.MelonLogger.Instance Log => Kit.Log;
    public static UnityEngine.KeyCode ViewKey => S2_LJ.FybCommon.FortifyApi.UseKey;
    public static UnityEngine.KeyCode RotateKey => Kit.RotateKey;
}
