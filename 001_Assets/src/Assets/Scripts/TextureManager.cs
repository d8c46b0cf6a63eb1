/*
 * Builds one 2048×2048 atlas texture from PNG tiles under the tiles folder and hands out
 * rectangles into it. A name passed to GetTexture(string) is looked up in textureMap. On a miss,
 * its _d.png image (with an optional _s.png alpha image) is packed into a free square of 16-pixel
 * cells taken from freeSpace and painted into mainTexture. A FileSystemWatcher queues changed PNG
 * paths from its own threads under lck. LateUpdate drains that queue on the main thread, repaints
 * tiles already packed, and uploads all pending pixel writes with one Apply. The block overloads
 * pick ambient-occlusion tiles from neighbour opacity and layer transition textures by priority.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Timber_and_Stone;
using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Event;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;
using UnityEngine;
using Random = System.Random;
using Rectangle = Timber_and_Stone.Utility.Rectangle;

internal class TextureManager : AManager<TextureManager> {
    /// <summary>
    /// Resolved against the process working directory once, when the class is first initialised;
    /// every lookup, key and watcher path is built from it.
    /// </summary>
    public static readonly string path = System.IO.Path.GetFullPath("tiles");

    /// <summary>
    /// Free runs of cell indices; each cell is a 16×16 pixel square of the atlas, and PackingCoord
    /// turns an index into its grid position.
    /// </summary>
    private List<SFree> freeSpace;
    /// <summary>
    /// Keys are paths relative to path without the _d.png suffix (e.g. blocks/stone); values are
    /// atlas rectangles in 0..1 texture coordinates. Only successful loads are stored.
    /// </summary>
    private Dictionary<string, Rectangle> textureMap;
    public Texture2D mainTexture;
    /// <summary>
    /// Set whenever pixels are written, so LateUpdate calls Apply at most once per frame however
    /// many tiles changed.
    /// </summary>
    private bool applyText;
    private FileSystemWatcher fileSystemWatcher;
    /// <summary>
    /// Filled from watcher threads and drained in LateUpdate; lck guards both sides.
    /// </summary>
    private Queue<string> fileSystemWatcherQueue;
    private object lck;

    public TextureManager() {
        // Cells 1 to 16383 start free. Cell 0 is held back: Awake paints it magenta and failed
        // lookups return its rectangle.
        freeSpace = new List<SFree>(new SFree[] { new SFree(1, 16384) });
        textureMap = new Dictionary<string, Rectangle>();

        fileSystemWatcherQueue = new Queue<string>();
        lck = new object();
    }

    protected override void Awake() {
        base.Awake();

        // 2048 / 16 gives 128 cells per side, and 128 × 128 = 16384 cells, matching the free-list
        // total. Point filtering keeps samples from blending with neighbouring tiles.
        mainTexture = new Texture2D(2048, 2048, TextureFormat.RGBA32, false);
        mainTexture.filterMode = FilterMode.Point;

        // Paints the 16×16 fallback square at the origin: i & 0xF is x and i >> 4 is y, so i = 37
        // lands at (5, 2). It reaches the GPU on the first Apply.
        for (int i = 0; i < 256; i += 1) {
            this.mainTexture.SetPixel(
                i & 0xF, i >> 4,
                Color.magenta
            );
        }

        // Failure to create the folder is swallowed; the check below then skips the watcher.
        try {
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
        } catch (Exception) {
            // Ignored
        }

        if (Directory.Exists(path)) {
            fileSystemWatcher = new FileSystemWatcher(path, "*.png") {
                IncludeSubdirectories = true
            };
            // Watcher events arrive on thread-pool threads, so the handlers only enqueue under
            // lck; Unity texture calls happen later on the main thread. Paths that no longer exist
            // are dropped.
            fileSystemWatcher.Created += (sender, e) => {
                if (!File.Exists(e.FullPath)) {
                    return;
                }

                lock (lck) {
                    fileSystemWatcherQueue.Enqueue(e.FullPath);
                }
            };
            fileSystemWatcher.Renamed += (sender, e) => {
                if (!File.Exists(e.FullPath)) {
                    return;
                }

                lock (lck) {
                    fileSystemWatcherQueue.Enqueue(e.FullPath);
                }
            };
            // A single save may raise several Changed events; each one just repaints the same tile
            // again.
            fileSystemWatcher.Changed += (sender, e) => {
                if (!File.Exists(e.FullPath)) {
                    return;
                }

                lock (lck) {
                    fileSystemWatcherQueue.Enqueue(e.FullPath);
                }
            };
            // If events cannot be enabled, hot reload is off but packing still works.
            try {
                fileSystemWatcher.EnableRaisingEvents = true;
            } catch (Exception) {
                // ignore
            }
        }
    }

    private void Start() {
    }

    private void LateUpdate() {
        // Count is read without the lock as a cheap check; the drain itself holds lck, so watcher
        // threads block while tiles are repainted.
        if (fileSystemWatcherQueue.Count > 0) {
            lock (lck) {
                string file;
                // Loops while the Dequeue(out) call yields a path; each path goes through
                // UpdateTexture, which ignores files not already in the atlas.
                while (fileSystemWatcherQueue.Dequeue(out file)) {
                    UpdateTexture(file);
                }
            }
        }

        if (applyText) {
            int i = 16384;
            foreach (SFree sFree in freeSpace) {
                i -= sFree.length;
            }

            // Cleared before Apply so the flag only reflects writes made after this upload.
            applyText = false;
            mainTexture.Apply();
        }
    }

    #region Utility 

    /// <summary>
    /// The trailing slash makes path a directory base for Uri, so path/blocks/stone_d.png becomes
    /// blocks/stone_d.png with forward slashes.
    /// </summary>
    public static string RelativePath(string file) {
        return new Uri(path + "/").MakeRelativeUri(new Uri(file)).ToString();
    }

    /// <summary>
    /// Turns a full PNG path into a texture key in place. blocks/stone_d.png loses its suffix and
    /// is accepted once that _d.png is confirmed on disk. A path ending in _s.png keeps its suffix,
    /// so the check on ..._s.png_d.png fails and false is returned with file unchanged.
    /// </summary>
    public static bool TextureFileName(ref string file) {
        var filename = RelativePath(file);
        if (filename.Length > 6 && filename.Substring(filename.Length - 6) == "_d.png") {
            filename = filename.Substring(0, filename.Length - 6);
        }
        if (File.Exists(path + "/" + filename + "_d.png")) {
            file = filename;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Lists keys for the diffuse images directly inside dir (no subfolders), ready to pass to
    /// GetTexture(string). Each array entry is rewritten to its key before it is added.
    /// </summary>
    public static string[] TexturesDir(string dir) {
        List<string> list = new List<string>();

        string[] filenames = System.IO.Directory.GetFiles(path + "/" + dir, "*_d.png", SearchOption.TopDirectoryOnly);
        for (int i = 0; i < filenames.Length; i++) {
            if (TextureFileName(ref filenames[i])) {
                list.Add(filenames[i]);
            }
        }
        return list.ToArray();
    }

    #endregion

    #region getTexture

    /// <summary>
    /// Picks a shading tile for face bf of block. The neighbour across that face is found, and its
    /// eight in-plane neighbours become a bitmask. The mask is then reduced to one of the tile
    /// patterns below.
    /// </summary>
    public STVector GetFakeAO(IBlock block, BlockFaces bf) {
        byte faceAO = 0;

        switch (bf) {
            case BlockFaces.PositiveX:
                faceAO = GetFakeAOX(block.relative(1, 0, 0));
                break;
            case BlockFaces.NegativeX:
                faceAO = GetFakeAOX(block.relative(-1, 0, 0));
                break;
            case BlockFaces.PositiveY:
                faceAO = GetFakeAOY(block.relative(0, 1, 0));
                break;
            case BlockFaces.NegativeY:
                faceAO = GetFakeAOY(block.relative(0, -1, 0));
                break;
            case BlockFaces.PositiveZ:
                faceAO = GetFakeAOZ(block.relative(0, 0, 1));
                break;
            case BlockFaces.NegativeZ:
                faceAO = GetFakeAOZ(block.relative(0, 0, -1));
                break;
        }
        // In the ring mask, bit values 0x01, 0x04, 0x10 and 0x40 are corners, and 0xAA holds the
        // four edges. Shifting the edge bits one place each way, with >> 7 wrapping 0x80 onto
        // 0x01, marks the corners next to an opaque edge. Inverting and casting to byte then keeps
        // only edges and isolated corners. Example: faceAO 0x07 has edge 0x02, which blocks
        // corners 0x01 and 0x04, so faceAO & fAO is 0x02.
        byte fAO = (byte)(faceAO & 0xAA);
        fAO = (byte)~(fAO << 1 | fAO >> 7 | fAO >> 1);
        // The switch lists the 47 patterns that reduction can yield. Each result's low nibble
        // picks the tile letter and its high nibble the rotation, both used just below.
        switch (faceAO & fAO) {
            case 0:
                faceAO = 0;
                break;
            case 0x01:
                faceAO = 1;
                break;
            case 0x02:
                faceAO = 22;
                break;
            case 0x04:
                faceAO = 17;
                break;
            case 0x05:
                faceAO = 18;
                break;
            case 0x08:
                faceAO = 38;
                break;
            case 0x09:
                faceAO = 40;
                break;
            case 0x0a:
                faceAO = 26;
                break;
            case 0x10:
                faceAO = 33;
                break;
            case 0x11:
                faceAO = 3;
                break;
            case 0x12:
                faceAO = 23;
                break;
            case 0x14:
                faceAO = 34;
                break;
            case 0x15:
                faceAO = 20;
                break;
            case 0x20:
                faceAO = 54;
                break;
            case 0x21:
                faceAO = 55;
                break;
            case 0x22:
                faceAO = 28;
                break;
            case 0x24:
                faceAO = 56;
                break;
            case 0x25:
                faceAO = 57;
                break;
            case 0x28:
                faceAO = 42;
                break;
            case 0x29:
                faceAO = 43;
                break;
            case 0x2a:
                faceAO = 29;
                break;
            case 0x40:
                faceAO = 49;
                break;
            case 0x41:
                faceAO = 2;
                break;
            case 0x42:
                faceAO = 24;
                break;
            case 0x44:
                faceAO = 19;
                break;
            case 0x45:
                faceAO = 4;
                break;
            case 0x48:
                faceAO = 39;
                break;
            case 0x49:
                faceAO = 41;
                break;
            case 0x4a:
                faceAO = 27;
                break;
            case 0x50:
                faceAO = 50;
                break;
            case 0x51:
                faceAO = 52;
                break;
            case 0x52:
                faceAO = 25;
                break;
            case 0x54:
                faceAO = 36;
                break;
            case 0x55:
                faceAO = 5;
                break;
            case 0x80:
                faceAO = 6;
                break;
            case 0x82:
                faceAO = 10;
                break;
            case 0x84:
                faceAO = 7;
                break;
            case 0x88:
                faceAO = 12;
                break;
            case 0x8a:
                faceAO = 13;
                break;
            case 0x90:
                faceAO = 8;
                break;
            case 0x92:
                faceAO = 11;
                break;
            case 0x94:
                faceAO = 9;
                break;
            case 0xa0:
                faceAO = 58;
                break;
            case 0xa2:
                faceAO = 61;
                break;
            case 0xa4:
                faceAO = 59;
                break;
            case 0xa8:
                faceAO = 45;
                break;
            case 0xaa:
                faceAO = 14;
                break;
            default:
                faceAO = 255;
                break;
        }

        // Example: pattern 0x02 maps to 22 (0x16), giving tile ao/aoG turned by RotateR90, while 0
        // gives ao/aoA unturned. The default 255 yields ao/aoP, and its high nibble 15 matches no
        // rotation case.
        STVector r = GetTexture("ao/ao" + (char)((faceAO & 0x0F) + 'A'));
        switch (faceAO >> 4) {
            case 1:
                return r.RotateR90();
            case 2:
                return r.Rotate180();
            case 3:
                return r.RotateL90();
        }
        return r;
    }

    /// <summary>
    /// Bits run round the ring in the YZ plane starting at (+y,+z): corners get 1, 4, 16 and 64,
    /// edges 2, 8, 32 and 128. Opaque means not transparent. GetFakeAOY and GetFakeAOZ follow the
    /// same ring order in the XZ and XY planes.
    /// </summary>
    private byte GetFakeAOX(IBlock block) {
        byte a = 0;
        if (!block.relative(0, 1, 1).properties.isTransparent()) { a += 1; }
        if (!block.relative(0, 0, 1).properties.isTransparent()) { a += 2; }
        if (!block.relative(0, -1, 1).properties.isTransparent()) { a += 4; }
        if (!block.relative(0, -1, 0).properties.isTransparent()) { a += 8; }
        if (!block.relative(0, -1, -1).properties.isTransparent()) { a += 16; }
        if (!block.relative(0, 0, -1).properties.isTransparent()) { a += 32; }
        if (!block.relative(0, 1, -1).properties.isTransparent()) { a += 64; }
        if (!block.relative(0, 1, 0).properties.isTransparent()) { a += 128; }
        return a;
    }

    private byte GetFakeAOY(IBlock block) {
        byte a = 0;
        if (!block.relative(1, 0, 1).properties.isTransparent()) { a += 1; }
        if (!block.relative(0, 0, 1).properties.isTransparent()) { a += 2; }
        if (!block.relative(-1, 0, 1).properties.isTransparent()) { a += 4; }
        if (!block.relative(-1, 0, 0).properties.isTransparent()) { a += 8; }
        if (!block.relative(-1, 0, -1).properties.isTransparent()) { a += 16; }
        if (!block.relative(0, 0, -1).properties.isTransparent()) { a += 32; }
        if (!block.relative(1, 0, -1).properties.isTransparent()) { a += 64; }
        if (!block.relative(1, 0, 0).properties.isTransparent()) { a += 128; }
        return a;
    }

    private byte GetFakeAOZ(IBlock block) {
        byte a = 0;
        if (!block.relative(1, 1, 0).properties.isTransparent()) { a += 1; }
        if (!block.relative(0, 1, 0).properties.isTransparent()) { a += 2; }
        if (!block.relative(-1, 1, 0).properties.isTransparent()) { a += 4; }
        if (!block.relative(-1, 0, 0).properties.isTransparent()) { a += 8; }
        if (!block.relative(-1, -1, 0).properties.isTransparent()) { a += 16; }
        if (!block.relative(0, -1, 0).properties.isTransparent()) { a += 32; }
        if (!block.relative(1, -1, 0).properties.isTransparent()) { a += 64; }
        if (!block.relative(1, 0, 0).properties.isTransparent()) { a += 128; }
        return a;
    }

    /// <summary>
    /// Shortcut for the top face.
    /// </summary>
    public void GetTexture(IBlock block, ATextureGroup tBase, ATextureGroup tTop, ATextureGroup tLeft, ATextureGroup tTopLeft, out STVector[] o) {
        GetTexture(block, BlockFaces.PositiveY, tBase, tTop, tLeft, tTopLeft, out o);
    }

    /// <summary>
    /// Builds up to four layered textures for one face: o[0] is the bottom layer and later entries
    /// are transition overlays from neighbouring groups. Neighbours that are null or share tBase's
    /// name add nothing.
    /// </summary>
    public void GetTexture(IBlock block, BlockFaces bf, ATextureGroup tBase, ATextureGroup tTop, ATextureGroup tLeft, ATextureGroup tTopLeft, out STVector[] o) {
        if (tBase == null) throw new ArgumentNullException("tBase");

        o = new STVector[4];
        STransition[] tmp = new STransition[4];
        bool free = true;

        // s records which neighbours already match the base: 0x02 top-left, 0x04 top, 0x08 left,
        // with bit 0 always set. Example: if only the left differs, s = 1 + 2 + 4 = 7.
        int s = 1;
        if (tTopLeft == null || tBase.name == tTopLeft.name) s += 0x02;
        if (tTop == null || tBase.name == tTop.name) s += 0x04;
        if (tLeft == null || tBase.name == tLeft.name) s += 0x08;

        // tmp[0] copies s now, so the later s |= st does not alter the base entry's mask. A plain
        // (non-transition) group gets mask -1 and the lowest possible priority, so it sorts first
        // and is drawn only as a base.
        if (tBase is ATransitionTextureGroup) {
            tmp[0] = new STransition(tBase, s, ((ATransitionTextureGroup)tBase).priority);
        } else {
            // free lets only the first plain group among base, top and left take a slot; later
            // plain groups are dropped.
            if (free) {
                tmp[0] = new STransition(tBase, -1, float.MinValue);
                free = false;
            }
        }

        // A differing transition top-left also covers top and left when they share its name, and
        // setting those bits in s stops them being added again. Example: top-left and top both
        // sand over grass gives st = 6 and no separate top entry.
        if (tTopLeft != null && (s & 0x02) == 0 && tTopLeft is ATransitionTextureGroup) {
            int st = 2;
            if (tTop != null && tTopLeft.name == tTop.name) st += 4;
            if (tLeft != null && tTopLeft.name == tLeft.name) st += 8;
            s |= st;
            tmp[1] = new STransition(tTopLeft, st, ((ATransitionTextureGroup)tTopLeft).priority);
        }

        if (tTop != null && (s & 0x04) == 0) {
            if (tTop is ATransitionTextureGroup) {
                tmp[2] = new STransition(tTop, 4, ((ATransitionTextureGroup)tTop).priority);
            } else {
                if (free) {
                    tmp[2] = new STransition(tTop, -1, float.MinValue);
                    free = false;
                }
            }
        }

        if (tLeft != null && (s & 0x08) == 0) {
            if (tLeft is ATransitionTextureGroup) {
                tmp[3] = new STransition(tLeft, 8, ((ATransitionTextureGroup)tLeft).priority);
            } else {
                if (free) {
                    tmp[3] = new STransition(tLeft, -1, float.MinValue);
                    free = false;
                }
            }
        }


        // Empty slots go last and the rest ascend by priority, so the lowest-priority texture
        // becomes the base and higher ones are overlaid on it. tBase always fills a slot, so
        // tmp[0] is non-null after sorting.
        Array.Sort(tmp, (objA, objB) => {
            if (objA.tex == null) {
                return objB.tex == null ? 0 : 1;
            }
            if (objB.tex == null) {
                return -1;
            }
            return objA.priority.CompareTo(objB.priority);
        });

        o[0] = tmp[0].tex.GetTexture(block, bf);
        int k = 1;
        // Plain groups past index 0 are skipped. A mask of 3 can only come from a transition base
        // whose top-left neighbour matches it, and it emits the C and A transitions. Any other
        // mask is cast directly to ETransition.
        for (int i = 1; i < 4 && tmp[i].tex != null; i++) {
            if (tmp[i].mask == -1) {
                continue;
            }
            if (tmp[i].mask == 3) {
                o[k++] = ((ATransitionTextureGroup)tmp[i].tex).GetTransition(block, bf, ATransitionTextureGroup.ETransition.C);
                o[k++] = ((ATransitionTextureGroup)tmp[i].tex).GetTransition(block, bf, ATransitionTextureGroup.ETransition.A);
            } else {
                o[k++] = ((ATransitionTextureGroup)tmp[i].tex).GetTransition(block, bf, (ATransitionTextureGroup.ETransition)tmp[i].mask);
            }
        }
    }

    /// <summary>
    /// These overloads wrap the Rectangle lookup below. On a miss they still return the fallback
    /// cell, so callers that need to know must use a bool overload.
    /// </summary>
    public STVector GetTexture(string location) {
        Rectangle rx;
        GetTexture(location, out rx);
        return new STVector(rx);
    }

    public bool GetTexture(string location, out STVector uv) {
        Rectangle rx;
        bool found = GetTexture(location, out rx);
        uv = new STVector(rx);
        return found;
    }

    public Rectangle GetTextureRect(string location) {
        Rectangle rx;
        GetTexture(location, out rx);
        return rx;
    }

    /// <summary>
    /// The cache is checked first; on a miss the image is packed and the key cached. Failures are
    /// not cached, so each later request retries and logs again. A full atlas makes LoadTexture
    /// return null and takes the same no-texture path.
    /// </summary>
    public bool GetTexture(string location, out Rectangle uv) {
        if (textureMap.TryGetValue(location, out uv)) {
            return true;
        }

        string file = path + "/" + location;
        try {
            if (File.Exists(file + "_d.png")) {
                if ((uv = LoadTexture(file)) != null) {
                    textureMap.Add(location, uv);
                    return true;
                }
            }

            AManager<GUIManager>.getInstance().AddTextLine("TextureManager: no texture ");
            AManager<GUIManager>.getInstance().AddTextLine(" " + file);
            // Long paths also get their last 30 characters on a separate line.
            if (file.Length > 30) {
                AManager<GUIManager>.getInstance().AddTextLine(" .. " + file.Substring(file.Length - 30));
            }
        } catch (Exception exp) {
            AManager<GUIManager>.getInstance().AddTextLine("TextureManager: " + exp.Message);
        }
        // The fallback is cell 0, the magenta square painted in Awake: 16 / 2048 per side.
        uv = new Rectangle(0, 0, 16f / this.mainTexture.width, 16f / this.mainTexture.height);
        return false;
    }

    #endregion

    /// <summary>
    /// De-interleaves cell index i into grid coordinates: x takes bits 0, 3, 4, 7, 8, 11, 12, 15
    /// and y takes bits 1, 2, 5, 6, 9, 10, 13, 14, each packed down in order. For i below 16384
    /// each result is 0..127. A run of 4^k cells starting at a multiple of 4^k maps onto a 2^k
    /// square. Example: i = 9 gives (3, 0); i = 6 gives (0, 3).
    /// </summary>
    private void PackingCoord(int i, out int X, out int Y) {
        Y = (i >> 1) & 0x3333;
        Y = ((Y | Y >> 2) & 0x0F0F);
        Y = ((Y | Y >> 4) & 0x00FF);
        X = i & 0x9999;
        X = ((X | X >> 2) & 0x8787);
        X = ((X | X >> 4) & 0x807F);
        X = ((X | X >> 8) & 0x00FF);
    }

    /// <summary>
    /// Repaints a tile already in the atlas after its file changed; new files are ignored until
    /// first requested. The stored rectangle is scaled back to pixels and reused, so a bigger image
    /// is cropped to it and a smaller one leaves magenta around it.
    /// </summary>
    private void UpdateTexture(string file) {
        var filename = file;

        Rectangle rect;
        var mainTex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
        Texture2D subTex = null;

        if (!TextureFileName(ref filename)) {
            return;
        }

        if (!textureMap.TryGetValue(filename, out rect)) {
            return;
        }

        filename = TextureManager.path + "/" + filename;

        if (!File.Exists(filename + "_d.png")) {
            return;
        }

        mainTex.LoadImage(File.ReadAllBytes(filename + "_d.png"));

        if (File.Exists(filename + "_s.png")) {
            subTex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            subTex.LoadImage(File.ReadAllBytes(filename + "_s.png"));
        }

        // Example: rect (0.0625, 0, 0.015625, 0.0078125) becomes x 128, y 0, 32 × 16 pixels.
        Rectangle rectReal = new Rectangle(rect.xMin * this.mainTexture.width, rect.yMin * this.mainTexture.height, rect.width * this.mainTexture.width, rect.height * this.mainTexture.height);

        LoadTexture(mainTex, subTex, rectReal);

        if (mainTex != null) {
            UnityEngine.Object.Destroy(mainTex);
        }
        if (subTex != null) {
            UnityEngine.Object.Destroy(subTex);
        }
        AManager<GUIManager>.getInstance().AddTextLine("Updated: " + filename + "_d.png");
    }

    /// <summary>
    /// Packs a new image and returns its rectangle in 0..1 coordinates, or null when no free run is
    /// large enough.
    /// </summary>
    private Rectangle LoadTexture(string file) {
        if (!File.Exists(file + "_d.png"))
            throw new FileNotFoundException("File not Found", file + "_d.png");

        Texture2D mainTex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
        mainTex.LoadImage(File.ReadAllBytes(file + "_d.png"));

        // Rounds the larger side up to a power of two by smearing the high bit downward, then
        // converts to cells. Example: a 20 × 16 image gives 19 → 31 → 32, so power = 2 cells per
        // side and newLengt = 4 cells.
        uint power = (uint)Mathf.Max(mainTex.width, mainTex.height) - 1;
        power |= power >> 1;
        power |= power >> 2;
        power |= power >> 4;
        power |= power >> 8;
        power |= power >> 16;
        power = (power + 1) / 16;

        int newLengt = (int)(power * power);

        // Runs are tried from the end of the list. Under the order SFree.CompareTo defines, longer
        // runs come first, so shorter runs are tried before longer ones.
        for (int i = freeSpace.Count - 1; i >= 0; i--) {
            if (freeSpace[i].length < newLengt) continue;

            var end = freeSpace[i].end;
            // The start is rounded up to a multiple of the block size so PackingCoord yields a
            // square. Example: in the initial run [1, 16384) a 4-cell block starts at 4, and [1,
            // 4) and [8, 16384) go back into the list.
            var newStart = (int)Math.Ceiling((float)freeSpace[i].start / newLengt) * newLengt;

            if (end - newStart < newLengt) continue;

            var old = freeSpace[i];
            freeSpace.RemoveAt(i);

            // Only non-empty leftovers are returned, so zero-length runs never enter the list.
            if (newStart - old.start != 0) {
                var a = new SFree(old.start, newStart);
                freeSpace.AddSort(a);
            }

            if((old.end - newStart - newLengt) != 0) {
                var a = new SFree(newStart + newLengt, old.end);
                freeSpace.AddSort(a);
            }

            int X, Y;
            PackingCoord(newStart, out X, out Y);

            // Slot rectangle in pixels: the full power × power cell square.
            var rectk = new Rectangle(X * 16, Y * 16, power * 16, power * 16);

            Texture2D subTex = null;
            if (File.Exists(file + "_s.png")) {
                subTex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                subTex.LoadImage(File.ReadAllBytes(file + "_s.png"));
            }

            LoadTexture(mainTex, subTex, rectk);

            if (mainTex != null) {
                UnityEngine.Object.Destroy(mainTex);
            }
            if (subTex != null) {
                UnityEngine.Object.Destroy(subTex);
            }

            // The returned size is the image rounded up to whole cells, not the slot. Example: 20
            // × 16 gives 32 × 16 pixels, i.e. 32/2048 by 16/2048. The rest of the slot stays
            // magenta and unused.
            return new Rectangle(
                X * 16f / mainTexture.width,
                Y * 16f / mainTexture.height,
                Mathf.Ceil(mainTex.width / 16f) * 16f / mainTexture.width,
                Mathf.Ceil(mainTex.height / 16f) * 16f / mainTexture.height
            );
        }

        return null;
    }

    /// <summary>
    /// Writes an image into the atlas at pixel rect, reading the source from its lower-left corner.
    /// When sizes differ, the whole rect is first filled magenta so uncovered pixels stand out. The
    /// copy is then clipped to both the rect and the image.
    /// </summary>
    private void LoadTexture(Texture2D mTex, Texture2D sTex, Rectangle rect) {
        if (rect.width != mTex.width || rect.height != mTex.height) {
            Color[] colArr =
                new Color[(int)(rect.width * rect.height)];

            for (int i = 0; i < colArr.Length; i += 1) {
                colArr[i] = Color.magenta;
            }

            this.mainTexture.SetPixels((int)rect.xMin, (int)rect.yMin, (int)rect.width, (int)rect.height, colArr);
        }

        rect = new Rectangle(rect.xMin, rect.yMin,
            Mathf.Min(mTex.width, (int)rect.width), Mathf.Min(mTex.height, (int)rect.height));

        Color[] mColor = mTex.GetPixels(0, 0, (int)rect.width, (int)rect.height);

        // With an _s image, alpha comes from its red channel, and pure magenta pixels there mean
        // full opacity. Without one, the diffuse alpha is kept.
        if (sTex != null) {
            Color[] sColor = sTex.GetPixels(0, 0, Mathf.Min((int)rect.width, sTex.width), Mathf.Min((int)rect.height, sTex.height));

            for (int i = 0; i < mColor.Length; i++) {
                if (sColor[i] == Color.magenta) {
                    mColor[i] = new Color(mColor[i].r, mColor[i].g, mColor[i].b, 1f);
                } else {
                    mColor[i] = new Color(mColor[i].r, mColor[i].g, mColor[i].b, sColor[i].r);
                }
            }
        }

        this.mainTexture.SetPixels((int)rect.xMin, (int)rect.yMin, (int)rect.width, (int)rect.height, mColor);
        // The upload is deferred to LateUpdate.
        applyText = true;
    }

    /// <summary>
    /// A half-open run [start, end) of free cell indices; only start and length are stored.
    /// </summary>
    private struct SFree : IComparable<SFree> {
        public int start;
        public int length;

        public SFree(int start, int end) {
            this.start = start;
            // length must be assigned before the end setter can run, since a struct constructor
            // may call members only once every field is set.
            this.length = 0;
            this.end = end;
        }

        public int end {
            get {
                return start + length;
            }
            set {
                length = value - start;
            }
        }

        /// <summary>
        /// Longer runs sort first; equal lengths put the higher start first. Example: (start 8,
        /// length 4) comes before (start 1, length 3).
        /// </summary>
        public int CompareTo(SFree other) {
            int rx = -length.CompareTo(other.length);
            if (rx == 0) {
                rx = -start.CompareTo(other.start);
            }
            return rx;
        }
    }

    #region Nested type: STransition

    /// <summary>
    /// One candidate layer: the group, its neighbour bitmask (or -1 for a plain group) and its sort
    /// priority.
    /// </summary>
    private struct STransition {
        public ATextureGroup tex;
        public int mask;
        public float priority;

        public STransition(ATextureGroup tex, int mask, float priority) {
            this.tex = tex;
            this.mask = mask;
            this.priority = priority;
        }
    }

    #endregion

}
