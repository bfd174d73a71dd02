// Stand-in for the game's own classes (global namespace), as a publicized game assembly shows them:
// the members the plugin calls, doing the host's plain work over their fields, which a scene sets.
// No game rules beyond that. Methods that Harmony patches are kept from inlining.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    public bool m_valid = true;
    public bool m_owner = true;

    public bool IsValid() => m_valid;
    public bool IsOwner() => m_owner;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack = 1;
        public GameObject m_dropPrefab;
        public bool m_cheated;

        public class SharedData
        {
            public string m_name;
        }
    }
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    /// <summary>
    /// Appends the stack as given and always returns true. The game's AddItem merges into matching
    /// stacks and refuses items that do not fit.
    /// </summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        m_inventory.Add(item);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!ContainsItem(item))
            return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0)
            m_inventory.Remove(item);
        return true;
    }

    public int CountItems(string name) => m_inventory.Where(item => item.m_shared.m_name == name).Sum(item => item.m_stack);

    public void RemoveItem(string name, int amount)
    {
        foreach (var item in m_inventory.Where(item => item.m_shared.m_name == name).ToArray())
        {
            int taken = System.Math.Min(amount, item.m_stack);
            RemoveItem(item, taken);
            amount -= taken;
        }
    }

    /// <summary>The first stack whose item one of the conversions takes, matched by shared name.</summary>
    internal ItemDrop.ItemData FindInput(IEnumerable<ItemDrop> inputs) =>
        inputs.Select(input => m_inventory.FirstOrDefault(item => item.m_shared.m_name == input?.m_itemData.m_shared.m_name))
            .FirstOrDefault(item => item != null);
}

public class Humanoid : MonoBehaviour
{
    public Inventory m_inventory = new();

    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public long m_playerID = 1;
    public bool m_dead, m_teleporting, m_inCutscene;
    public GameObject m_hovering;
    public HashSet<string> m_knownMaterial = new();
    public CraftingStation m_currentStation;

    /// <summary>For a host: the text of the last message shown.</summary>
    public string LastMessage { get; set; }

    public long GetPlayerID() => m_playerID;
    public bool IsDead() => m_dead;
    public bool IsTeleporting() => m_teleporting;
    public bool InCutscene() => m_inCutscene;
    public GameObject GetHoverObject() => m_hovering;
    public bool IsMaterialKnown(string sharedName) => m_knownMaterial.Contains(sharedName);
    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public void Message(MessageHud.MessageType type, string msg) => LastMessage = msg;

    /// <summary>Use pressed: interacts with the hovered Fermenter or cooking station.</summary>
    private void Update()
    {
        if (!ZInput.GetButtonDown("Use") || m_hovering == null)
            return;
        var fermenter = m_hovering.GetComponentInParent<Fermenter>();
        var station = m_hovering.GetComponentInParent<CookingStation>();
        if (fermenter != null)
            fermenter.Interact(this, false, false);
        else if (station != null)
            station.OnInteract(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel) =>
        recipe.m_resources.All(requirement =>
            m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) >= requirement.GetAmount(qualityLevel));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (var requirement in requirements)
            m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.GetAmount(qualityLevel) * multiplier);
    }
}

public class Container : MonoBehaviour
{
    public ZNetView m_nview;
    public Inventory m_inventory = new();
    public bool m_private;
    public long m_creator;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => m_nview = GetComponent<ZNetView>();

    /// <summary>The piece's destroy callback.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroyed()
    {
    }

    private void OnDestroy() => OnDestroyed();

    /// <summary>Would load the inventory from network data; the stand-in holds it in place.</summary>
    public void Load()
    {
    }

    public bool IsOwner() => m_nview.IsOwner();
    public Inventory GetInventory() => m_inventory;
    public bool CheckAccess(long playerID) => !m_private || playerID == m_creator;
}

public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10f;
    public List<long> m_permitted = new();

    /// <summary>False inside a ward that does not permit the local player.</summary>
    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck) =>
        !FindObjectsOfType<PrivateArea>().Any(area =>
            (area.transform.position - point).sqrMagnitude <= (area.m_radius + radius) * (area.m_radius + radius)
            && !area.m_permitted.Contains(Player.m_localPlayer?.GetPlayerID() ?? 0));
}

public class Switch : MonoBehaviour
{
}

public class CookingStation : MonoBehaviour
{
    public string m_name;
    public List<ItemConversion> m_conversion = new();
    public List<ItemMessage> m_incompatibleItems = new();
    public Switch m_addFoodSwitch;
    public ZNetView m_nview;
    public bool m_requireFire = true;
    public bool m_fireLit = true;
    public string m_noCookableItemsMessage = "$msg_nocookitems";
    /// <summary>Prefab names in the cooking slots: a raw input while cooking, the output when done.</summary>
    public string[] m_slots = new string[3];

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public class ItemMessage
    {
        public ItemDrop m_item;
    }

    /// <summary>Collects done food, else inserts a cookable item from the user's inventory.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OnInteract(Humanoid user)
    {
        var player = user as Player;
        var done = m_conversion.FirstOrDefault(conversion => m_slots.Contains(conversion.m_to.name));
        if (done != null)
        {
            m_slots[System.Array.IndexOf(m_slots, done.m_to.name)] = null;
            user.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = done.m_to.m_itemData.m_shared, m_dropPrefab = done.m_to.gameObject });
            return true;
        }
        var item = FindCookableItem(user.GetInventory());
        if (item == null)
            player?.Message(MessageHud.MessageType.Center, m_noCookableItemsMessage);
        else if (m_requireFire && !IsFireLit())
            player?.Message(MessageHud.MessageType.Center, "$msg_needfire");
        else if (GetFreeSlot() < 0)
            player?.Message(MessageHud.MessageType.Center, "$msg_nocookroom");
        else
        {
            user.GetInventory().RemoveItem(item, 1);
            RPC_AddItem(player?.GetPlayerID() ?? 0, item.m_dropPrefab.name, item.m_cheated);
        }
        return true;
    }

    public bool IsItemAllowed(string itemName) => m_conversion.Any(conversion => conversion.m_from.name == itemName);
    public bool HaveDoneItem() => m_conversion.Any(conversion => m_slots.Contains(conversion.m_to.name));
    public int GetFreeSlot() => System.Array.IndexOf(m_slots, null);
    public bool IsFireLit() => m_fireLit;
    public ItemDrop.ItemData FindCookableItem(Inventory inventory) => inventory.FindInput(m_conversion.Select(conversion => conversion.m_from));

    public void RPC_AddItem(long sender, string itemName, bool cheated)
    {
        if (IsItemAllowed(itemName) && GetFreeSlot() >= 0)
            m_slots[GetFreeSlot()] = itemName;
    }
}

public class Fermenter : MonoBehaviour
{
    public string m_name = "$piece_fermenter";
    public List<ItemConversion> m_conversion = new();
    public ZNetView m_nview;
    public bool m_hasRoof = true;
    public bool m_exposed;
    /// <summary>The stable hash of the mead base's prefab name; 0 while empty.</summary>
    public int m_content;

    public enum Status
    {
        Empty,
        Fermenting,
        Exposed,
        Ready
    }

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    /// <summary>When empty, inserts a fermentable item from the user's inventory under a roof.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || GetStatus() != Status.Empty)
            return false;
        var item = FindCookableItem(user.GetInventory());
        var message = item == null ? "$msg_noprocessableitems"
            : !m_hasRoof ? "$piece_fermenter_needroof"
            : m_exposed ? "$piece_fermenter_exposed" : null;
        if (message != null)
        {
            (user as Player)?.Message(MessageHud.MessageType.Center, message);
            return true;
        }
        user.GetInventory().RemoveItem(item, 1);
        RPC_AddItem((user as Player)?.GetPlayerID() ?? 0, item.m_dropPrefab.name.GetStableHashCode(), item.m_cheated);
        return true;
    }

    /// <summary>
    /// Reports only Empty or Fermenting. The game also reports Exposed and Ready, worked out from
    /// exposure and the time since the mead base went in.
    /// </summary>
    public Status GetStatus() => m_content == 0 ? Status.Empty : Status.Fermenting;
    public int GetContent() => m_content;
    public ItemDrop.ItemData FindCookableItem(Inventory inventory) => inventory.FindInput(m_conversion.Select(conversion => conversion.m_from));
    public bool IsItemAllowed(ItemDrop.ItemData item) => IsItemAllowed(item.m_dropPrefab.name.GetStableHashCode());
    public bool IsItemAllowed(int stableHash) => m_conversion.Any(conversion => conversion.m_from.name.GetStableHashCode() == stableHash);

    /// <summary>Would recompute roof and exposure; the stand-in keeps the fields the scene set.</summary>
    public void UpdateCover(float dt, bool forceUpdate)
    {
    }

    public void RPC_AddItem(long sender, int stableHash, bool cheated)
    {
        if (GetStatus() == Status.Empty && IsItemAllowed(stableHash))
            m_content = stableHash;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name;
}

public class Recipe
{
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources;
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;

        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

public class Localization
{
    public static Localization instance { get; } = new();

    /// <summary>The stand-in has no translations, so text is shown as written.</summary>
    public string Localize(string text) => text;
}

public static class ZInput
{
    internal static readonly HashSet<string> Pressed = new();

    public static bool GetButton(string name) => Pressed.Contains(name);
    /// <summary>
    /// Same test as GetButton, so a button reads as pressed on every frame it stays in the set. In
    /// the game, button-down is true only on the frame of the press.
    /// </summary>
    public static bool GetButtonDown(string name) => Pressed.Contains(name);

    /// <summary>For a host: the button goes down in the next frame and is released after it.</summary>
    public static void Press(string name) => Pressed.Add(name);
}

public static class StringExtensionMethods
{
    /// <summary>A hash that stays the same across runs and machines (FNV-1a over the characters).</summary>
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char character in text)
                hash = (hash ^ character) * 16777619;
            // FNV-1a is not the game's own string hash, so hashes computed here differ from the
            // ones the game computes for the same names.
            return (int)hash;
        }
    }
}
