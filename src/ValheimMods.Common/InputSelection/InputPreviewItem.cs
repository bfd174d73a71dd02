using System.Linq;

namespace ValheimMods.Common.InputSelection;

/// <summary>
/// One accepted input, with how many the player carries and how many accessible storage holds.
/// </summary>
public sealed class InputPreviewItem
{
    public InputPreviewItem(ItemDrop item, int inventoryCount, int storageCount)
    {
        Item = item;
        InventoryCount = inventoryCount;
        StorageCount = storageCount;
    }

    public ItemDrop Item { get; }
    public int InventoryCount { get; }
    public int StorageCount { get; }

    /// <summary>
    /// How many items of that drop prefab the inventory holds, summed over its stacks.
    /// </summary>
    public static int Count(Inventory inventory, string prefabName) =>
        inventory.GetAllItems()
            .Where(item => item?.m_dropPrefab != null && item.m_dropPrefab.name == prefabName)
            .Sum(item => item.m_stack);
}
