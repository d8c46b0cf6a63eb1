/*
 * Stores one chunk's block grid and hides or shows the chunk's renderers. Each block keeps its
 * type, HP and a byte of bit flags, with one bool property per flag bit. The grid is sized from
 * the ChunkManager instance's chunkSize, so that instance must exist before construction. Hide
 * disables renderers, remembers each one's layer and moves it to layer 31; Show undoes this.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChunkData
{
    public bool fullStone;
    public bool fullAir;

    [System.Flags]
    public enum BlockFlag : byte { None = 0, Meta = 1, Work = 2, Road = 4, Hall = 8, Farm = 16, Livestock = 32, All = 255 }

    public struct BlockData
    {
        public int blockType;
        public float blockHP;

        private BlockFlag flags;

        public bool beingWorked
        {
            get { return anyFlags(BlockFlag.Work); }
            set { if (value) setFlags(BlockFlag.Work); else clrFlags(BlockFlag.Work); }
        }
        public bool isLivestock
        {
            get { return anyFlags(BlockFlag.Livestock); }
            set { if (value) setFlags(BlockFlag.Livestock); else clrFlags(BlockFlag.Livestock); }
        }
        public bool isRoad
        {
            get { return anyFlags(BlockFlag.Road); }
            set { if (value) setFlags(BlockFlag.Road); else clrFlags(BlockFlag.Road); }
        }
        public bool isHall
        {
            get { return anyFlags(BlockFlag.Hall); }
            set { if (value) setFlags(BlockFlag.Hall); else clrFlags(BlockFlag.Hall); }
        }
        public bool isFarm
        {
            get { return anyFlags(BlockFlag.Farm); }
            set { if (value) setFlags(BlockFlag.Farm); else clrFlags(BlockFlag.Farm); }
        }

        public bool closedNode;

        public void setFlags(BlockFlag flags) { this.flags = (BlockFlag)(((byte)this.flags) | ((byte)flags)); }
        public void clrFlags(BlockFlag flags) { this.flags = (BlockFlag)(((byte)this.flags) & ~((byte)flags)); }
        /// <summary>
        /// True only when every requested bit is set. For example, Road|Hall (12) checked for Road
        /// (4) gives 12 &amp; 4 = 4, so the result is true. Asking for None always returns true.
        /// </summary>
        public bool allFlags(BlockFlag flags) { return (((byte)this.flags) & ((byte)flags)) == ((byte)flags); }
        /// <summary>
        /// Asking for None always returns false.
        /// </summary>
        public bool anyFlags(BlockFlag flags) { return (((byte)this.flags) & ((byte)flags)) > 0; }
        public BlockFlag getFlags() { return flags; }
    };

    public BlockData[,,] blocks { get; private set; }

    public ChunkData() {
        // The Y size is 1, so the grid holds a single layer of blocks.
        blocks = new BlockData[AManager<ChunkManager>.getInstance().chunkSize.x, 1, AManager<ChunkManager>.getInstance().chunkSize.z];
    }

    public Transform chunkObj;
    public List<Transform> childObjects;

    /// <summary>
    /// Each hidden renderer is mapped to the layer it had before hiding, so Show can put it back.
    /// </summary>
    private Dictionary<Renderer, int> HideShowRenderers = new Dictionary<Renderer, int>();
    public void Hide() { 
        foreach(Renderer r in chunkObj.GetComponents<Renderer>())
        {
            // Renderers that are already disabled are skipped, so Show will not turn them on.
            if (!r.enabled) continue;
            r.enabled = false;
            // If a renderer is already recorded, its first saved layer is kept and is not replaced
            // by 31.
            if (!HideShowRenderers.ContainsKey(r))
            {
                HideShowRenderers.Add(r, r.gameObject.layer);
            }
            r.gameObject.layer = 31;
        }
        // This call also returns chunkObj's own renderers, but the enabled check skips them
        // because the first loop already disabled them.
        foreach(Renderer r in chunkObj.GetComponentsInChildren<Renderer>())
        {
            if (!r.enabled) continue;
            r.enabled = false;
            if (!HideShowRenderers.ContainsKey(r))
            {
                HideShowRenderers.Add(r, r.gameObject.layer);
            }
            r.gameObject.layer = 31;
        }
    }
    public void Show() {
        foreach (KeyValuePair<Renderer, int> kvp in HideShowRenderers)
        {
            // Renderers that have been destroyed since hiding compare equal to null and are
            // skipped.
            if (kvp.Key != null)
            {
                kvp.Key.enabled = true;
                kvp.Key.gameObject.layer = kvp.Value;
            }
        }
        HideShowRenderers.Clear();
    }
    public void RemoveFromHideShow(Renderer r)
    {
        if (HideShowRenderers.ContainsKey(r))
        {
            // The layer is restored, but the renderer stays disabled.
            r.gameObject.layer = HideShowRenderers[r];
            HideShowRenderers.Remove(r);
        }
    }
    public void AddToHideShow(Renderer r)
    {
        // The renderer is disabled whatever its current state, so Show will enable it later.
        r.enabled = false;
        if (!HideShowRenderers.ContainsKey(r))
        {
            HideShowRenderers.Add(r, r.gameObject.layer);
        }
        r.gameObject.layer = 31;
    }
}
