using System;

namespace CookFromStorage
{
    /// <summary>
    /// Moves single items from an inventory into a station, putting the item back when the station
    /// does not take it.
    /// </summary>
    internal static class StorageInputTransfer
    {
        /// <summary>
        /// Gives the container's inventory only when the container is accessible to the player and
        /// owned locally.
        /// </summary>
        internal static bool TryGetInventory(Container container, Player player, out Inventory inventory)
        {
            inventory = NearbyStorage.IsAccessible(container, player) && container.IsOwner() ? container.GetInventory() : null;
            return inventory != null;
        }

        /// <summary>
        /// Takes one item from the inventory (the player's own when container is null) and adds it to
        /// the target. Only a transfer that added confirms counts; otherwise the item is back in the
        /// inventory as it was.
        /// </summary>
        internal static bool ConsumeOne(Container container, Inventory inventory, Player player, ItemDrop.ItemData item,
            string targetName, Func<bool> canTransfer, Action add, Func<bool> added)
        {
            int stackBefore = item.m_stack;
            bool confirmed = false;
            if (canTransfer() && inventory.RemoveItem(item, 1))
            {
                try
                {
                    add();
                    confirmed = added();
                }
                finally
                {
                    if (!confirmed)
                    {
                        // A stack of one leaves the inventory when taken, so it is added back whole.
                        item.m_stack = stackBefore;
                        if (!inventory.ContainsItem(item))
                            inventory.AddItem(item);
                    }
                }
            }
            if (!confirmed)
                CookFromStoragePlugin.Log.LogWarning(
                    $"{targetName} did not take {item.m_shared.m_name} from {(container == null ? "the inventory of " + player.name : container.name)}; the item was kept.");
            return confirmed;
        }
    }
}
