/*
 * A tree standing on one terrain block regrows over time, shows a stump, sapling or full model of
 * one of four species according to its health, and can be chopped, burned or removed along with
 * its stump. Every visible change runs HideTree and then ShowTree: HideTree disables every child
 * renderer, and ShowTree turns back on only the model that matches the current health. The
 * inChopQue flag is kept in step with TerrainObjectManager's chop queue whenever the tree is
 * queued or dequeued. Save writes a versioned binary record that Load reads back through
 * LoadVersion1, which reparents the tree to its chunk and calls Init.
 */
using UnityEngine;
using System.IO;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;

public class TreeFlora : MonoBehaviour, IGUIWindow {

    /// <summary>
    /// Chunk indices into ChunkManager.chunkArray; HideTree and LoadVersion1 cast these to int, so
    /// they must name an existing chunk.
    /// </summary>
    public Vector3 chunkPos;
    public Vector3 blockPos;

    public enum eTreeStage { STUMP, SAPLING, MATURE , BURNT }
    public float health;
    /// <summary>
    /// Holds "seed", "sapling" or "full". ShowTree and the window title go by health instead, so
    /// both fields must be set together.
    /// </summary>
    public string stage;
    public bool beingChopped;
    public bool inChopQue;
    public bool onFire;
    public bool destump;
    public int treeIndex;
    public int maxVariants;
    public Material textures, queTextures;
    public Transform chopper;

    /// <summary>
    /// Variant runs from 1 to maxVariants and selects the numbered full-tree child model; type runs
    /// from 0 to 3 and is compared against BlockProperties.TreeTypes.
    /// </summary>
    int variant;
    int type;

    void Update() {
        //Checks whether tree's slowly healing.
        if (onFire) {
            return;
        }

        if (health < 100f) {
            // Health regrows at 0.01 per second, so a chopped tree at 0 needs 5000 seconds to pass
            // 50 and 4000 more to pass 90.
            health += 0.01f * Time.deltaTime;
            if (health > 100f) {
                health = 100;
            }
            //Else if chain (Nested) to check for when the tree turns into a sapling / completely healed.
            else if (stage == "seed" && health > 50f) {
                SproutSapling();
            }
            else if (stage == "sapling" && health > 90f) {
                GrowFull();
            }
        }
        else {
            // Clamps health that was set above 100.
            health = 100;
        }
    }


    /// <summary>
    /// called from Chunk on chunk initiation.
    /// </summary>
    public void Init() {
        //Rotate tree arround to give variation for each tree
        transform.Rotate(new Vector3(0,Random.Range(0,360),0));

        // The integer form of Random.Range excludes its upper bound, so 0, 1 or 2 comes back and
        // about one tree in three gets a tilt of up to 5 degrees.
        if(Random.Range(0,3) == 1) {
            transform.Rotate(new Vector3(0,0,Random.Range(-5,5f)));
        }
        
        Vector3 eul = transform.eulerAngles;
        // The spin is re-randomised here, replacing the first random y rotation while keeping the
        // tilt.
        eul.y = Random.Range(0,360);
        transform.eulerAngles = eul;

        float scaleValue = Random.Range(.8f,1.2f);
        transform.localScale = new Vector3(scaleValue,scaleValue,scaleValue);

        // The upper bound is excluded, so type is one of the four species 0 to 3 and variant runs
        // from 1 to maxVariants.
        type = Random.Range(0, 4);
        variant = Random.Range(1,maxVariants+1);

        // The checks run in order so that later ones overwrite earlier ones: health 70 gives
        // "sapling", 95 gives "full", and 30 gives "seed".
        if (health >= 50) {
            stage = "sapling";
        }
        if (health >= 90) {
            stage = "full";
        }
        if(health < 50) {
            stage = "seed";
        }
        HideTree();
        ShowTree();
    }

    //Call to chop the tree--Called from worker when it has finished chopping it.
    public void Chop() {
        // The tree leaves the queue and gets its normal materials back before dropping to a stump
        // at health 0.
        TerrainObjectManager.getInstance().RemoveFromChopQueue(this);
        RenderTextured();

        health = 0;
        inChopQue = false;
        stage = "seed";
        beingChopped = false;

        HideTree();
        ShowTree();

        // When stump removal was requested, the stump that has just been shown is queued again so
        // a worker comes back to remove it.
        if (destump) {
            inChopQue = true;
            TerrainObjectManager.getInstance().AddToChopQue(this);
            if (AManager<DesignationManager>.getInstance().showingDesignations) {
                RenderQueued();
            }
        }
    }

    //Grow a tree that is both Chopped and just a seed into a sapling
    public void SproutSapling() {
        stage = "sapling";
        HideTree();
        ShowTree();
    }
    //Animation for the tree being chopped, called from Worker when it chops it.
    public void ChopSwing() {
        // Only full-grown trees play the chop animation; stumps and saplings are left as they are.
        if (stage != "full") {
            return;
        }
        HideTree();
        if (type == (int)BlockProperties.TreeTypes.PINE) {
            // The "A" copy of the chosen variant is shown, and its treeChop clip is rewound to the
            // start and cross-faded in over 0.1 seconds so that every swing replays from the
            // beginning.
            transform.Find("PineTree" + variant + "A/Tree").renderer.enabled = true;
            transform.Find("PineTree" + variant + "A/Stump").renderer.enabled = true;
            transform.Find("PineTree" + variant + "A").animation["treeChop"].normalizedTime = 0;
            transform.Find("PineTree" + variant + "A").animation.CrossFade("treeChop", .1f);
        }
        else if (type == (int)BlockProperties.TreeTypes.FIR) {
            transform.Find("FirTree" + variant + "A/Tree").renderer.enabled = true;
            transform.Find("FirTree" + variant + "A/Stump").renderer.enabled = true;
            transform.Find("FirTree" + variant + "A").animation["treeChop"].normalizedTime = 0;
            transform.Find("FirTree" + variant + "A").animation.CrossFade("treeChop", .1f);
        }
        else if (type == (int)BlockProperties.TreeTypes.OAK) {
            transform.Find("OakTree" + variant + "A/Tree").renderer.enabled = true;
            transform.Find("OakTree" + variant + "A/Stump").renderer.enabled = true;
            transform.Find("OakTree" + variant + "A").animation["treeChop"].normalizedTime = 0;
            transform.Find("OakTree" + variant + "A").animation.CrossFade("treeChop", .1f);
        }
        else if (type == (int)BlockProperties.TreeTypes.BIRCH) {
            transform.Find("BirchTree" + variant + "A/Tree").renderer.enabled = true;
            transform.Find("BirchTree" + variant + "A/Stump").renderer.enabled = true;
            transform.Find("BirchTree" + variant + "A").animation["treeChop"].normalizedTime = 0;
            transform.Find("BirchTree" + variant + "A").animation.CrossFade("treeChop", .1f);
        }
    }


    public void Burn() {
        Debug.Log("here");
        // Burning leaves health at 5, which is in the stump band, marks the base block as burnt,
        // and lets ShowTree pick a burnt stump model.
        health = 5;
        stage = "seed";
        onFire = true;
        ChunkManager cm = AManager<ChunkManager>.getInstance();
        cm.SetBlock(Coordinate.FromChunkBlock(chunkPos,blockPos),BlockProperties.BlockTreeBaseBurnt);
        HideTree();
        ShowTree();
    }

    //Grow a tree that is both Chopped and a sapling to a full grown tree
    public void GrowFull() {
        stage = "full";
        HideTree();
        ShowTree();
    }

    //If you Unchopped a tree then this will set the block to dirt and show the full grown tree again
    public void DeStump() {
        // Unity defers the actual destruction until the end of the frame, so the block edits below
        // still run.
        Destroy(gameObject);
        Coordinate coordinate = Coordinate.FromChunkBlock (chunkPos, blockPos);
        var cm = AManager<ChunkManager>.getInstance ();
        cm.SetBlock (coordinate, BlockProperties.BlockDirt);
        // The base block becomes dirt, and the two blocks above the base, which the tree occupied,
        // are cleared to air.
        cm.SetBlock (coordinate + Vector3i.up, BlockProperties.BlockAir);
        cm.SetBlock (coordinate + Vector3i.up + Vector3i.up, BlockProperties.BlockAir);
    }


    //Used to make sure that arrows dont float in the air when they've hit a tree
    public void OnTriggerEnter(Collider collider) {
        if (collider.transform.tag == "Arrow") {
            // Parenting the arrow to the tree makes it move with the tree and be destroyed along
            // with it.
            collider.transform.parent = transform;
            collider.transform.GetComponent<Arrow>().Stick();
        }
    }

    public void OnTriggerExit(Collider collider) {
    }

    //Hides the tree
    public void HideTree() {
        Renderer[] renders = GetComponentsInChildren<Renderer> ();
        foreach(Renderer render in renders) {
            render.enabled = false;
            // Each renderer is also removed from the chunk's hide/show list, so that the chunk
            // does not switch it back on and only ShowTree controls it.
            AManager<ChunkManager>.getInstance().chunkArray[(int)chunkPos.x, (int)chunkPos.y, (int)chunkPos.z].RemoveFromHideShow(render);
        }
    }

    //Change the textures to the designation textures
    public void RenderQueued() {
        Renderer[] renders = GetComponentsInChildren<Renderer> ();
        foreach(Renderer render in renders) {
            // Every child renderer gets the single designation material, so the tree shows as
            // queued until RenderTextured restores it.
            render.material = queTextures;
        }
    }
    //Change the textures back to the regular textures
    public void RenderTextured() {
        Renderer[] renders = GetComponentsInChildren<Renderer>();
        foreach (Renderer render in renders) {
            render.material = textures;
        }
    }

    //Show a tree
    public void ShowTree() {
        // The default collider is the full-tree size, 1.6 units tall with its centre at 0.8, so
        // its base sits at the tree's origin.
        gameObject.GetComponent<BoxCollider>().center = new Vector3(0, 0.8f, 0);
        gameObject.GetComponent<BoxCollider>().size = new Vector3(0.15f, 1.6f, 0.15f);

        if (onFire) {
            // The integer form of Random.Range(1, 4) picks burntstump1, 2 or 3. This path returns
            // before the collider is shrunk, so a burnt stump keeps the full-tree collider.
            transform.Find("burntstump" + UnityEngine.Random.Range(1, 4)).renderer.enabled = true;
            return;
        }

        // Health below 50 shows the species stump with a collider 0.25 units tall, from 50 up to
        // below 90 shows the sapling at 1 unit, and 90 or more shows the numbered full variant.
        if (health < 50) {
            gameObject.GetComponent<BoxCollider>().center = new Vector3(0, 0.125f, 0);
            gameObject.GetComponent<BoxCollider>().size = new Vector3(0.15f, 0.25f, 0.15f);
            if (type == (int)BlockProperties.TreeTypes.PINE) {
                transform.Find("PineStump").renderer.enabled = true;
            }
            else if (type == (int)BlockProperties.TreeTypes.FIR) {
                transform.Find("FirStump").renderer.enabled = true;
            }
            else if (type == (int)BlockProperties.TreeTypes.OAK) {
                transform.Find("OakStump").renderer.enabled = true;
            }
            else if (type == (int)BlockProperties.TreeTypes.BIRCH) {
                transform.Find("BirchStump").renderer.enabled = true;
            }
        }
        else if (health < 90) {
            gameObject.GetComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
            gameObject.GetComponent<BoxCollider>().size = new Vector3(0.15f, 1f, 0.15f);
            if (type == (int)BlockProperties.TreeTypes.PINE) {
                transform.Find("PineSapling").renderer.enabled = true;
            }
            else if (type == (int)BlockProperties.TreeTypes.FIR) {
                transform.Find("FirSapling").renderer.enabled = true;
            }
            else if (type == (int)BlockProperties.TreeTypes.OAK) {
                transform.Find("OakSapling").renderer.enabled = true;
            }
            else if (type == (int)BlockProperties.TreeTypes.BIRCH) {
                transform.Find("BirchSapling").renderer.enabled = true;
            }
        }
        else {
            if (type == (int)BlockProperties.TreeTypes.PINE) {
                transform.Find("PineTree" + variant).renderer.enabled = true;
            }
            else if (type == (int)BlockProperties.TreeTypes.FIR) {
                transform.Find("FirTree" + variant).renderer.enabled = true;
            }
            else if (type == (int)BlockProperties.TreeTypes.OAK) {
                transform.Find("OakTree" + variant).renderer.enabled = true;
            }
            else if (type == (int)BlockProperties.TreeTypes.BIRCH) {
                transform.Find("BirchTree" + variant).renderer.enabled = true;
            }
        }
    }

    public string GetSaveData() {
        // Builds a slash-separated text record with a trailing slash, for example
        // "0/1/2/3/4/5/87.5/True/False/". It carries no destump, type or variant.
        string s = string.Empty;
        s += chunkPos.x;
        s += "/" + chunkPos.y;
        s += "/" + chunkPos.z;
        s += "/" + blockPos.x;
        s += "/" + blockPos.y;
        s += "/" + blockPos.z;
        
        s += "/" + health;
        s += "/" + inChopQue;
        s += "/" + onFire;
        s += "/";
        return s;
    }

    public void GUIwindow() {
        GUIManager gG = AManager<GUIManager>.getInstance();
        GUI.skin = gG.skin;
        // Viewport y counts up from the bottom of the screen while GUI y counts down from the top,
        // so it is flipped. On a 1920x1080 screen, viewport (0.5, 0.25) places the window at (980,
        // 810).
        Vector3 winPos = Camera.main.WorldToViewportPoint(transform.position);

        // Seeds get a single checkbox, which needs 66 pixels; other stages get a second checkbox
        // and need 88.
        int height = 66;
        if (stage != "seed") {
            height = 88;
        }

        Rect wind1 = new Rect(Screen.width * winPos.x + 20, Screen.height - Screen.height * winPos.y, 230, height);
        // mouseInGUI is only set here, never cleared, so it stays true for the rest of the frame
        // after any tree window claims the mouse.
        if (wind1.Contains(Event.current.mousePosition) == true) {
           //Check to see if mouse is inside the gui
           AManager<GUIManager>.getInstance().mouseInGUI = true;
        }
        //Draws the window
        string name, label;

        string typeName = string.Empty;
        switch(type) {
            case (int)BlockProperties.TreeTypes.PINE:
                typeName = "Pine";
            break;
            case (int)BlockProperties.TreeTypes.FIR:
                typeName = "Fir";
            break;
            case (int)BlockProperties.TreeTypes.OAK:
                typeName = "Oak";
            break;
            case (int)BlockProperties.TreeTypes.BIRCH:
                typeName = "Birch";
            break;
        };

        // The title goes by health: 90 or more is "Mature", 50 or less is "Stump", and anything in
        // between is "Sapling".
        if (health >= 90) {
            name = "Mature " + typeName + " Tree";
            label = "Chop down tree.";
        }
        else if (health <= 50) {
            name = typeName + " Stump";
            label = "Remove tree stump.";
        }
        else {
            name = typeName + " Tree Sapling";
            label = "Chop down sapling";
        }

        gG.DrawWindow(wind1, name, false);
        /////////////////////////////////////////////////////////////////////////////////Start Check Boxes
        //If not seed, then its got gui options --> 1-Destump if cut. 2-Chop.
        if (stage != "seed") {
            // When the chop box returns true, the tree's queue entry is updated to match. Both
            // turning chopping on and turning it off also clear destump, so stump removal must be
            // chosen again afterwards.
            if (gG.DrawCheckBox(new Rect(wind1.xMin + 8, wind1.yMin + 24 + 10, 220, 22), label, ref inChopQue)) {
                if (inChopQue == false) {
                    TerrainObjectManager.getInstance().RemoveFromChopQueue(this);
                    destump = false;
                }
                else {
                    TerrainObjectManager.getInstance().AddToChopQue(this);
                    if (AManager<DesignationManager>.getInstance().showingDesignations) {
                        RenderQueued();
                    }
                }
                destump = false;
            }
            if (gG.DrawCheckBox(new Rect(wind1.xMin + 8, wind1.yMin + 24 + 10 + 24, 220, 22), "Remove tree stump.", ref destump)) {
                // Ticking stump removal on a tree that is not queued queues it for chopping as
                // well, because the tree has to be cut down before its stump can go. Unticking
                // stump removal leaves the queue as it is.
                if (destump && !inChopQue) {
                    inChopQue = true;
                    TerrainObjectManager.getInstance().AddToChopQue(this);
                    if (AManager<DesignationManager>.getInstance().showingDesignations) {
                        RenderQueued();
                    }
                }
            }
        }
        //If stump, then gui options -->1- Cut as normal
        else {
            // A seed offers only the chop box, which here queues the stump for removal without a
            // separate destump flag.
            if (gG.DrawCheckBox(new Rect(wind1.xMin + 8, wind1.yMin + 24 + 10, 220, 22), label, ref inChopQue)) {
                if (inChopQue == false) {
                    TerrainObjectManager.getInstance().RemoveFromChopQueue(this);
                }
                else {
                    TerrainObjectManager.getInstance().AddToChopQue(this);
                    if (AManager<DesignationManager>.getInstance().showingDesignations) {
                        RenderQueued();
                    }
                }
            }
        }
    }

    public void Save(Stream ms) { //Save method
        // The record holds the type name, version 2, six position floats, health, a flag byte (1
        // for inChopQue, 2 for onFire, 4 for destump), then type and variant. LoadVersion1 reads
        // it in this same order.
        ms.WriteBytes(GetType().ToString().GetBytes());
        ms.WriteBytes(((ushort)2).GetBytes()); //save version

        ms.WriteBytes(chunkPos.x.GetBytes());
        ms.WriteBytes(chunkPos.y.GetBytes());
        ms.WriteBytes(chunkPos.z.GetBytes());
        ms.WriteBytes(blockPos.x.GetBytes());
        ms.WriteBytes(blockPos.y.GetBytes());
        ms.WriteBytes(blockPos.z.GetBytes());
        ms.WriteBytes(health.GetBytes());
        byte b = 0;
        if (inChopQue) b |= 1;
        if (onFire) b |= 2;
        if (destump) b |= 4;
        ms.WriteByte(b);
        ms.WriteByte((byte)type);
        ms.WriteByte((byte)variant);
    }

    public void Load(Stream stream) { //Load method
        stream.GetString(); //TYPE
        ushort version = stream.GetUInt16();
        // Version 1 records have no type or variant, so the random values picked by Init stay.
        // Version 2 overwrites them after Init and redraws the tree. Any other version reads
        // nothing beyond the header.
        switch (version) {
            case 1:
                LoadVersion1(stream);
                break;
            case 2:
                LoadVersion1(stream);
                type = stream.ReadByte();
                variant = stream.ReadByte();
                HideTree();
                ShowTree();
                break;
        }
    }

    private void LoadVersion1(Stream stream) {
        ChunkManager cm = AManager<ChunkManager>.getInstance();
        float voxelSize = cm.voxelSize;
        chunkPos = new Vector3(stream.GetSingle(), stream.GetSingle(), stream.GetSingle());
        blockPos = new Vector3(stream.GetSingle(), stream.GetSingle(), stream.GetSingle());

        transform.parent = cm.chunkArray[(int)chunkPos.x, (int)chunkPos.y, (int)chunkPos.z].chunkObj.transform;
        // The tree sits at the centre of its block in x and z and on top of the block in y: with
        // voxelSize 1, blockPos (3, 4, 5) gives the local position (3.5, 5, 5.5).
        transform.localPosition = new Vector3(blockPos.x * voxelSize + voxelSize / 2, blockPos.y * voxelSize + voxelSize, blockPos.z * voxelSize + voxelSize / 2);
        TerrainObjectManager.getInstance().AddTree(this);

        health = stream.GetSingle();
        int b = stream.ReadByte();
        inChopQue = (b & 1) > 0;
        onFire = (b & 2) > 0;
        destump = (b & 4) > 0;
        // The tree re-enters the chop queue from its saved flag without changing its materials.
        if (inChopQue) TerrainObjectManager.getInstance().AddToChopQue(this);
        // Init runs last so that the stage is derived from the loaded health. It also
        // re-randomises the rotation, scale, type and variant.
        Init();
    }
}
