/*
 * Keeps one menu tree per non-empty key and returns the root item of each tree, in the order the
 * keys were first set. Set copies an item and all its descendants breadth-first into a SubTree, so
 * each parent is stored before its children and can be found by UUID when they are attached.
 * Delete drops a key's tree. All access to the subtree list goes through one lock, and SubTree
 * relies on that lock for thread safety.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GG.Models.Taskbar;

namespace GG.Services.Taskbar;

internal sealed class ContextMenuManager
{
    /// <summary>
    /// Kept as a list rather than a dictionary so GetRoots returns trees in the order their keys
    /// were first added; lookups scan it linearly.
    /// </summary>
    private readonly List<SubTree> _subTrees = new();
    /// <summary>
    /// Guards _subTrees and every SubTree in it.
    /// </summary>
    private readonly object _subTreeLock = new();

    /// <summary>
    /// Replaces the whole tree for key. A null item keeps the key registered with an empty tree.
    /// Re-setting an existing key reuses its SubTree, so the key keeps its place in GetRoots.
    /// </summary>
    public bool Set(string key, MenuItem? item)
    {
        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentException("Key cannot be empty", nameof(key));
        }

        lock (this._subTreeLock)
        {
            var subTree = this.GetSubTreeByKey(key);
            if (subTree is null)
            {
                subTree = new SubTree(key);
                this._subTrees.Add(subTree);
            }

            // Clears the old contents before rebuilding. Nothing is merged with the previous tree.
            subTree.Clear();
            if (item is null)
            {
                return true;
            }

            var queue = new Queue<MenuItem>();
            // Records each queued item's parent UUID, with null for the top item, so SubTree.Add
            // knows where to attach it. For A with children B and C, and B with child D, the order
            // is A (root), B→A, C→A, D→B.
            var uuidToParentUuid = new Dictionary<string, string?> { [item.UUID] = null };

            queue.Enqueue(item);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                var parentUuid = uuidToParentUuid[current.UUID];

                // Breadth-first order guarantees the parent was already added. A UUID that appears
                // twice makes Add throw on its second occurrence.
                subTree.Add(current, parentUuid);
                if (current.Children is null)
                {
                    continue;
                }

                foreach (var child in current.Children)
                {
                    queue.Enqueue(child);
                    uuidToParentUuid[child.UUID] = current.UUID;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Returns false when no tree has the key.
    /// </summary>
    public bool Delete(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentException("Key cannot be empty", nameof(key));
        }

        lock (this._subTreeLock)
        {
            for (int i = 0; i < this._subTrees.Count; i++)
            {
                if (this._subTrees[i].Key == key)
                {
                    this._subTrees.RemoveAt(i);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Builds a new list on each call, so callers can change it without affecting the stored trees.
    /// </summary>
    public List<MenuItem> GetRoots()
    {
        lock (this._subTreeLock)
        {
            var roots = new List<MenuItem>();
            foreach (var subtree in this._subTrees)
            {
                roots.Add(subtree.Root!);
            }
            return roots;
        }
    }

    /// <summary>
    /// Callers must already hold _subTreeLock.
    /// </summary>
    private SubTree? GetSubTreeByKey(string key)
    {
        foreach (var menu in this._subTrees)
        {
            if (menu.Key == key)
            {
                return menu;
            }
        }
        return null;
    }

    /// <summary>
    /// A logical tree of serializable TaskBarMenuItem objects
    /// </summary>
    /// <remarks>
    /// This class is intentionally not threadsafe.  Any thread safety must be implemented by the caller.
    /// </remarks>
    private sealed class SubTree
    {
        public SubTree(string key)
        {
            this.Key = key;
        }

        public string Key { get; }
        public MenuItem? Root { get; set; }
        /// <summary>
        /// Used only as a set of the UUIDs present in this tree.
        /// </summary>
        public ConcurrentDictionary<string, bool> Uuids { get; } = new();

        public void Clear()
        {
            this.Uuids.Clear();
            this.Root = null;
        }

        /// <summary>
        /// Adds a copy of item under parentUuid, or as the root when parentUuid is null or empty.
        /// Empty UUIDs, duplicate UUIDs, a second root or an unknown parent all throw.
        /// </summary>
        public void Add(MenuItem item, string? parentUuid)
        {
            if (string.IsNullOrEmpty(item.UUID))
            {
                throw new InvalidOperationException("Empty UUID");
            }

            if (this.Uuids.ContainsKey(item.UUID))
            {
                throw new InvalidOperationException("UUID already exists");
            }

            // The copy starts with an empty Children list, so the stored tree shares no lists with
            // the caller's item. Its children are attached later by their own Add calls.
            var normalizedItem = new MenuItem
            {
                UUID = item.UUID,
                Text = item.Text,
                Style = item.Style,
                Children = new List<MenuItem>()
            };

            if (string.IsNullOrEmpty(parentUuid))
            {
                if (this.Root is not null)
                {
                    throw new InvalidOperationException("Trying to overwrite existing top level item");
                }

                this.Root = normalizedItem;
            }
            else
            {
                // The cheap set check runs first. The tree walk below then finds the actual parent
                // object.
                if (!this.Uuids.ContainsKey(parentUuid))
                {
                    throw new InvalidOperationException("Parent UUID does not exist");
                }

                var parent = this.GetItemByUuid(parentUuid);
                if (parent is null)
                {
                    throw new InvalidOperationException("Parent UUID not found");
                }

                parent.Children ??= new List<MenuItem>();
                parent.Children.Add(normalizedItem);
            }

            this.Uuids[item.UUID] = true;
        }

        /// <summary>
        /// Searches breadth-first from Root on every call, so the cost grows with the size of the
        /// tree.
        /// </summary>
        public MenuItem? GetItemByUuid(string uuid)
        {
            if (this.Root == null)
            {
                return null;
            }

            var queue = new Queue<MenuItem>();
            queue.Enqueue(this.Root);

            while (queue.Count > 0)
            {
                var menu = queue.Dequeue();

                if (menu.UUID == uuid)
                {
                    return menu;
                }

                if (menu.Children == null)
                {
                    continue;
                }

                foreach (var child in menu.Children)
                {
                    queue.Enqueue(child);
                }
            }

            return null;
        }
    }
}
