// Stand-in for the game's own types the mod uses: input, the item registry, items and inventory
// slots, the player, shops and the pawn shop, notifications, loading and saving, and the tree
// instancing data. Plain state only; the host builds the world from them.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace Il2CppScheduleOne
{
    public static class GameInput
    {
        public enum ButtonCode { PrimaryClick }
        public static bool GetButton(ButtonCode b) => Input.GetKey(KeyCode.Mouse0);
        public static bool GetButtonDown(ButtonCode b) => Input.GetKeyDown(KeyCode.Mouse0);
    }

    public static class Registry
    {
        private static readonly Dictionary<string, ItemDefinition> Items = new(StringComparer.OrdinalIgnoreCase);
        public static T GetItem<T>(string id) where T : ItemDefinition => Items.TryGetValue(id, out var d) ? d as T : null;
        public static void AddToRegistry(ItemDefinition d) => Items[d.ID] = d;
    }
}

namespace Il2CppScheduleOne.DevUtilities
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }
        internal override void Awake() => Instance = (T)this;
    }

    public class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
    {
        public static T Instance { get; private set; }
        internal override void Awake() => Instance = (T)this;
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemDefinition : UnityEngine.Object
    {
        public string ID, Name, Description;
        public int StackLimit = 10;
        public float BasePurchasePrice;
        public Sprite Icon;
        public ItemInstance GetDefaultInstance(int quantity = 1) => new ItemInstance { Definition = this, Quantity = quantity };
    }

    public sealed class ItemInstance
    {
        public ItemDefinition Definition;
        public int Quantity;
        public string ID => Definition.ID;
    }

    public sealed class ItemSlot
    {
        public ItemInstance ItemInstance;
        public Func<ItemInstance, bool> HardFilter;
        public int Quantity => ItemInstance?.Quantity ?? 0;
        public bool DoesItemMatchHardFilters(ItemInstance ii) => HardFilter?.Invoke(ii) ?? true;

        public void ChangeQuantity(int by)
        {
            if (ItemInstance == null) return;
            ItemInstance.Quantity += by;
            if (ItemInstance.Quantity <= 0) ItemInstance = null;
        }
    }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public sealed class Player : MonoBehaviour
    {
        public static Player Local { get; private set; }
        internal override void Awake() => Local = this;
    }

    public sealed class PlayerInventory : DevUtilities.PlayerSingleton<PlayerInventory>
    {
        public readonly List<ItemSlot> Slots = Enumerable.Range(0, 8).Select(_ => new ItemSlot()).ToList();
        public int EquippedIndex = -1;
        public ItemSlot EquippedSlot => EquippedIndex >= 0 && EquippedIndex < Slots.Count ? Slots[EquippedIndex] : null;

        private int Room(ItemSlot s, ItemInstance ii) =>
            s.ItemInstance == null ? ii.Definition.StackLimit
            : s.ItemInstance.ID == ii.ID ? ii.Definition.StackLimit - s.Quantity : 0;

        public bool CanItemFitInInventory(ItemInstance ii, int quantity) => Slots.Sum(s => Room(s, ii)) >= quantity;

        // Fills the stacks of the same item first, then empty slots.
        public void AddItemToInventory(ItemInstance ii)
        {
            int left = ii.Quantity;
            foreach (var s in Slots.OrderBy(s => s.ItemInstance == null))
            {
                int n = Math.Min(left, Room(s, ii));
                if (n <= 0) continue;
                if (s.ItemInstance == null) s.ItemInstance = ii.Definition.GetDefaultInstance(0);
                s.ChangeQuantity(n);
                left -= n;
            }
        }
    }

    public sealed class PlayerMovement : DevUtilities.PlayerSingleton<PlayerMovement>
    {
        public void Teleport(Vector3 position, Quaternion rotation, bool resetVelocity)
        {
            Player.Local.transform.position = position;
            Player.Local.transform.rotation = rotation;
        }
    }
}

namespace Il2CppScheduleOne.UI
{
    public sealed class PawnShopInterface : DevUtilities.Singleton<PawnShopInterface>
    {
        public Il2CppReferenceArray<ItemSlot> PawnSlots = new(new[] { new ItemSlot() });
        public float GetItemValue(ItemInstance ii) => ii.Definition.BasePurchasePrice * ii.Quantity;
    }

    public sealed class NotificationsManager : DevUtilities.Singleton<NotificationsManager>
    {
        public readonly List<string> Shown = new();
        /// <summary>
        /// This stub only appends "title: subtitle" to Shown and ignores the icon, duration and
        /// sound, where the game shows the notification on screen.
        /// </summary>
        public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f, bool playSound = true) =>
            Shown.Add(title + ": " + subtitle);
    }
}

namespace Il2CppScheduleOne.UI.Shop
{
    public sealed class ShopListing
    {
        public ItemDefinition Item;
        public float Price;
    }

    public sealed class ShopInterface : MonoBehaviour
    {
        public string ShopName;
        public readonly List<ShopListing> Listings = new();
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public sealed class LoadManager : DevUtilities.Singleton<LoadManager>
    {
        public string LoadedGameFolderPath;
        public bool IsGameLoaded;
    }

    // Save() tells onSaveStart and then writes the save (the host's part).
    public sealed class SaveManager : DevUtilities.Singleton<SaveManager>
    {
        public event Action onSaveStart;
        public void Save() => onSaveStart?.Invoke();
    }
}

namespace Il2CppScheduleOne.Instancing
{
    public sealed class InstanceObjectData
    {
        public string Id;
        public Texture2D PositionData;
        public Vector2 MinMaxLodDistance;
        public Mesh Mesh;
        public Material Material;
        public Vector3 PositionOffset;
        public int InstanceCount;
    }

    public sealed class InstancingManager : MonoBehaviour
    {
        public Il2CppSystem.Collections.Generic.List<InstanceObjectData> BackedInstanceObjects = new();
    }
}

namespace Il2CppScheduleOne.Map
{
    public sealed class FoliageRustleSound : MonoBehaviour { }
}
