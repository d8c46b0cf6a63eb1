/*
 * Keeps track of every tree and shrub in the scene and hands out the work of chopping trees,
 * clearing shrubs, foraging berries and gathering wild grass. Start registers five work pools with
 * the faction controller's work pool. Each pool's getWork scans its entries and returns the task
 * whose metric is lowest and below the caller's value. The designation methods fill the chop and
 * de-bush dictionaries, and the removal methods take entries back out of the sets and queues.
 * World state is stored in two ways: a text file written by SaveGame and read by LoadGame, and a
 * binary save section (TerrainObjectData) registered with GameSave; both store trees, shrubs and
 * the fire objects parented under this manager's transform.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;
using Timber_and_Stone.API;
using Timber_and_Stone.Tasks;

 

/// <summary>
/// The nested pools reach the single instance through getInstance() to read treeObjects and
/// shrubObjects.
/// </summary>
public class TerrainObjectManager : AManager<TerrainObjectManager> {
    /// <summary>
    /// Created in Start with a back-reference to this manager and registered as the
    /// "vanilla.terrainobjectdata" save section.
    /// </summary>
    TerrainObjectData terrainObjectData;

    /// <summary>
    /// Prefabs that are instantiated for each tree and shrub record read by LoadGame and
    /// TerrainObjectData.LoadVersion1.
    /// </summary>
    public Transform treeObject;
    public Transform shrubObject;
	/// <summary>
	/// Every registered tree. FindClosestTree, CheckChopDesignation and the independent chop pool
	/// scan it in full. Being a HashSet, adding the same tree twice is a no-op.
	/// </summary>
	public HashSet<TreeFlora> treeObjects = new HashSet<TreeFlora>();

	public HashSet<Shrub> shrubObjects = new HashSet<Shrub>();
  

    /// <summary>
    /// Trees designated for chopping. Membership in its dictionary is the queue, and AddToChopQue
    /// and RemoveFromChopQueue keep each tree's inChopQue flag in step with it.
    /// </summary>
    private TreeWorkPool chopQue = new TreeWorkPool();
    /// <summary>
    /// Wild grass tasks keyed by block coordinate, filled by AddWildGrass and pruned inside its own
    /// getWork.
    /// </summary>
    private WildgrassWorkPool wildGrassPool = new WildgrassWorkPool();
    /// <summary>
    /// Offers chop work on any healthy tree, whether or not it was designated.
    /// </summary>
    private IndependentTreeWorkPool independentChopQue = new IndependentTreeWorkPool();
    private DeBushWorkPool deBushQue = new DeBushWorkPool();
    private ForageShrubWorkPool forageShrubWorkPool = new ForageShrubWorkPool();
	
	// Use this for initialization
	void Start ()
    {
        // The controller component must already exist on WorldManager's controllerObj when Start
        // runs. Each pool is registered under a string id.
        AFactionController controller = WorldManager.getInstance().controllerObj.GetComponent<AFactionController>();
        controller.getWorkPool().RegisterPool("vanilla.foragegrass", wildGrassPool);
        controller.getWorkPool().RegisterPool("vanilla.choptree", chopQue);
        controller.getWorkPool().RegisterPool("vanilla.independentlychoptree", independentChopQue);
        controller.getWorkPool().RegisterPool("vanilla.forageshrub",forageShrubWorkPool);
        controller.getWorkPool().RegisterPool("vanilla.debush", deBushQue);
        // The section is built here, not as a field initializer, because it needs this instance as
        // its parent.
        terrainObjectData = new TerrainObjectData(this);
        GameSave.sections.Add("vanilla.terrainobjectdata", terrainObjectData);
    }
	
	// Update is called once per frame
	void Update () {

	}

	public void AddTree(TreeFlora treeObj) 
    {
		treeObjects.Add(treeObj);
    }
    public void AddShrub(Shrub shrubObj)
    {        
        shrubObjects.Add(shrubObj);
    }
    /// <summary>
    /// Switches every tree in the chop queue and every shrub in the de-bush queue to the queued
    /// look. HideTreesInQueue switches them back to textured.
    /// </summary>
    public void ShowTreesInQueue()
    {
        foreach (KeyValuePair<TreeFlora, WorkChopTree> descriptor in chopQue.trees)
        {
            descriptor.Key.RenderQueued();
        }

        //render stuff in deBush Que
        foreach (KeyValuePair<Shrub, WorkChopShrub> descriptor in deBushQue.shrubs)
        {
            descriptor.Key.RenderQueued();
        }
    }
    public void HideTreesInQueue() {
        foreach (KeyValuePair<TreeFlora, WorkChopTree> descriptor in chopQue.trees)
        {
            descriptor.Key.RenderTextured();
        }

        //render stuff in deBush Que
        foreach (KeyValuePair<Shrub, WorkChopShrub> descriptor in deBushQue.shrubs)
        {
            descriptor.Key.RenderTextured();
        }
    }


    /// <summary>
    /// A tree already in the queue is ignored. A new entry is drawn as queued only while
    /// designations are shown; otherwise it keeps its textured look until ShowTreesInQueue runs.
    /// </summary>
    public void AddToChopQue(TreeFlora fTree)
    {
        if (!chopQue.trees.ContainsKey(fTree))
        {
            chopQue.trees.Add(fTree, new WorkChopTree(chopQue, fTree));
            fTree.inChopQue = true;
            if (DesignationManager.getInstance().showingDesignations)
                fTree.RenderQueued();
        }
    }

    /// <summary>
    /// Does nothing if the tree is not queued. Otherwise it removes the entry, clears the flag,
    /// interrupts whichever unit holds the task and restores the textured look.
    /// </summary>
    public void RemoveFromChopQueue(TreeFlora fTree)
    {
        WorkChopTree task;
        if(chopQue.trees.TryGetValue(fTree,out task))
        {
            chopQue.trees.Remove(fTree);
            fTree.inChopQue = false;
            if(task.unit != null)
            {
                task.unit.interruptTask();
            }
            fTree.RenderTextured();
        }
    }
    /// <summary>
    /// Clears the flag even when the shrub was not queued. No unit is interrupted and no render
    /// change is made.
    /// </summary>
    public void RemoveFromDebushQue(Shrub shrub)
    {
        deBushQue.shrubs.Remove(shrub);
        shrub.inChopQue = false;
    }

    public void AddToDeBushQue(Shrub shrub)
    {
        if (!deBushQue.shrubs.ContainsKey(shrub))
        {
            deBushQue.shrubs.Add(shrub, new WorkChopShrub(deBushQue, shrub));
            shrub.inChopQue = true;
        }
    }

  
    /// <summary>
    /// Linear scan that keeps the nearest tree with health of at least 90, not being chopped, and
    /// whose treeIndex is not in the unit's unpathableIndexes. The unit must carry an
    /// APlayableEntity component. Example: tree A at distance 5 with health 95 and tree B at
    /// distance 3 with health 80 gives A. Because the test is a strict &lt;, the first of two
    /// equally distant trees found in the set wins.
    /// </summary>
    public Transform FindClosestTree(Transform unit)
    {
        Vector3 currentPos = unit.position;
        TreeFlora closestFTree = null;
        float closestDistance = float.PositiveInfinity;

        foreach (TreeFlora t in treeObjects)
        {


            float distance = Vector3.Distance(currentPos, t.transform.position);
            if (distance < closestDistance && t.health >= 90 && !t.beingChopped && !(unit.GetComponent<APlayableEntity>().unpathableIndexes.Contains(t.treeIndex)))
            {
                closestFTree = t;
                closestDistance = distance;
            }
        }
        if (closestFTree == null)
            return null;//nothing found that fits the requirements
        return closestFTree.transform;
    }

    /// <summary>
    /// Same scan as FindClosestTree without the unpathable check. The starting limit of 99999 means
    /// a tree at that distance or farther is never returned.
    /// </summary>
    public Transform FindClosestTree2(Transform unit)
    {
        Vector3 currentPos = unit.position;
        TreeFlora closestFTree = null;
        float closestDistance = 99999;

        foreach (TreeFlora t in treeObjects)
        {


            float distance = Vector3.Distance(currentPos, t.transform.position);
            if (distance < closestDistance && t.health >= 90 && !t.beingChopped)
            {
                closestFTree = t;
                closestDistance = distance;
            }
        }
        if (closestFTree == null)
            return null;//nothing found that fits the requirements
        return closestFTree.transform;
    }

    //Find all fTrees within a box, and add them to a list of selected FTrees in the designation controller
    public void CheckChopDesignation(Bounds box)
    {
        // Every tree whose position lies in the box is added, so overlapping calls can add the
        // same transform again if selectedTrees allows it.
        foreach (TreeFlora t in treeObjects)
        {
            if (box.Contains(t.transform.position))
                DesignManager.getInstance().selectedTrees.Add(t.transform);

        }
    }

    /// <summary>
    /// A tree below 50 health counts as a stump and goes through DeStump; otherwise the tree's own
    /// Chop runs. unit is only passed on to DeStump.
    /// </summary>
    public void Chop(Transform unit, TreeFlora fTree)
    {
        if (fTree.health < 50)
        {
            DeStump(unit,fTree);
            return;
        }

        fTree.Chop();
    }


    /// <summary>
    /// Drops the shrub from the de-bush queue and from shrubObjects after its own DeBush. Its game
    /// object is not destroyed here.
    /// </summary>
    public void DeBush(Transform unit, Shrub shrub)
    {
        shrub.DeBush(unit);
        deBushQue.shrubs.Remove(shrub);
        shrubObjects.Remove(shrub);
    }

    /// <summary>
    /// Order matters: the chopper is interrupted before the object is destroyed, and the
    /// replacement block id is written at the shrub's chunk/block position.
    /// </summary>
    public void RemoveShrub(Shrub shrub,int replacementBlock)
    {
        shrubObjects.Remove(shrub);
        if(shrub.chopper != null)
        {
            shrub.chopper.GetComponent<APlayableEntity>().interruptTask();
        }
        deBushQue.shrubs.Remove(shrub);
        BlockProperties newBlockType = BlockProperties.fromID(replacementBlock);
        ChunkManager.getInstance().SetBlock(Coordinate.FromChunkBlock(shrub.chunkPos, shrub.blockPos), newBlockType);
        Destroy(shrub.gameObject);
    }
    //is used to remove a fTree and replace its block with the given block
    public void RemoveTree(TreeFlora fTree,int replacementBlock)
    {
        // Removes the tree from the set first so scans made while the chopper is being interrupted
        // no longer see it.
        treeObjects.Remove(fTree);
        if (fTree.chopper != null)
        {
            fTree.chopper.GetComponent<APlayableEntity>().interruptTask();
        }
        chopQue.trees.Remove(fTree);
        // Reads the same TreeFlora component again to get the chunk and block positions for the
        // replacement block.
        TreeFlora fTreeController = fTree.GetComponent<TreeFlora>();
        ChunkManager.getInstance().SetBlock(Coordinate.FromChunkBlock(fTreeController.chunkPos, fTreeController.blockPos), BlockProperties.fromID(replacementBlock));
        Destroy(fTree.gameObject);
    }

   
    /// <summary>
    /// Removes the tree from the chop queue and the tree set around the tree's own DeStump.
    /// inChopQue is not changed here.
    /// </summary>
    public void DeStump(Transform unit, TreeFlora fTree)
    {
        chopQue.trees.Remove(fTree);
        fTree.DeStump();
        treeObjects.Remove(fTree);
    }

   /// <summary>
   /// Text layout: the tree count, then the shrub count, then one line per tree, one per shrub,
   /// then one "x/y/z" line per child transform. LoadGame reads them in that order. Returns an
   /// empty string on success or the exception text. The writer is opened before the try, so a
   /// failure to open propagates instead.
   /// </summary>
   public string SaveGame(string gameFolder)
    {
        StreamWriter sw = new StreamWriter("saves/" + gameFolder + "/tr" + ".sav");
        //1 write the amount of worldGenTree and fTrees and spawned Trees

        try
        {
            string saveString = string.Empty;

            //2 we can save the ftrees as is, because their position is already like chunkpos.blockpos
            sw.WriteLine(treeObjects.Count);
            sw.WriteLine(shrubObjects.Count);

            //3 write the data
            //save the fTrees
            foreach (TreeFlora fTreeController in treeObjects)
            {
                saveString = fTreeController.GetSaveData();

                sw.WriteLine(saveString);
                saveString = string.Empty;
            }
            foreach (Shrub shrub in shrubObjects)
            {
                saveString = shrub.GetSaveData();
                sw.WriteLine(saveString);
                saveString = string.Empty;
            }

            // The children are the fire objects parented here by AddFire. World positions are
            // written.
            foreach (Transform child in transform)
            {
                saveString = child.position.x + "/" + child.position.y + "/" + child.position.z;
                sw.WriteLine(saveString);
                saveString = string.Empty;
            }

            sw.Flush();
            sw.Close();
            return string.Empty;
        }
        catch (Exception e)
        {
            sw.Close();
            Debug.Log(e);
			return e.ToString();
        }
    }

    /// <summary>
    /// The cap checks childCount &gt; 50, so with 50 children a new fire is accepted (making 51),
    /// and with 51 it is destroyed.
    /// </summary>
    public void AddFire(Transform newFireObj)
    {
        //Limit the amount of child objects to a safe value
        if (transform.childCount > 50)
        {
            Destroy(newFireObj.gameObject);
            return;
        }
        //if this transform already has a parent, set the child to be in this transform so they don't get saved twice
        newFireObj.parent = this.transform;
    }
    /// <summary>
    /// Destroys all tree and shrub objects and empties both sets, both queues and the wild grass
    /// pool. Fire children and the independent pool's cache are left alone; that cache drops
    /// destroyed trees on its next getWork.
    /// </summary>
    public void ClearAll()
    {
        foreach(Shrub shrub in shrubObjects)
        {
            Destroy(shrub.gameObject);
        }
        shrubObjects.Clear();

        foreach (TreeFlora tree in treeObjects)
        {
            Destroy(tree.gameObject);
        }
        treeObjects.Clear();
        chopQue.trees.Clear();
        deBushQue.shrubs.Clear();


        wildGrassPool.wildGrass.Clear();
    }
    /// <summary>
    /// A coordinate already present is ignored, so each block has at most one gather task.
    /// </summary>
    public void AddWildGrass(Coordinate coord)
    {
        if (!wildGrassPool.wildGrass.ContainsKey(coord))
        {
            wildGrassPool.wildGrass.Add(coord, new WorkGatherWildGrass(wildGrassPool,coord));
        }
    }
    public void RemoveWildGrass(Coordinate coord)
    {
        if (wildGrassPool.wildGrass.ContainsKey(coord))
        {
            wildGrassPool.wildGrass.Remove(coord);
        }
    }

    /// <summary>
    /// Reads the file written by SaveGame. Each tree or shrub line is split on '/', and fields 0–5
    /// are chunk and block coordinates parsed as ints. A malformed line throws from the parse.
    /// </summary>
    public void LoadGame(string gameFolder)
    {        
        Transform chunks = ChunkManager.getInstance().gameObject.transform;

        float voxelSize = ChunkManager.getInstance().voxelSize;
        StreamReader sr = File.OpenText("saves/" + gameFolder + "/tr" + ".sav");

        int treeAm = int.Parse(sr.ReadLine());

        int shrubAm = int.Parse(sr.ReadLine());
        for (int i = 0; i < treeAm; i++)
        {
            string fTreeData = sr.ReadLine();
            string[] currentFTreeData = fTreeData.Split('/');
            //load the ftrees

            int chunkX = int.Parse(currentFTreeData[0]);
            int chunkY = int.Parse(currentFTreeData[1]);
            int chunkZ = int.Parse(currentFTreeData[2]);
            int blockX = int.Parse(currentFTreeData[3]);
            int blockY = int.Parse(currentFTreeData[4]);
            int blockZ = int.Parse(currentFTreeData[5]);
            Transform fTreeObj = (Transform)Instantiate(treeObject, Vector3.zero, Quaternion.identity);

            //Adjust the position so the tree stays centered on the voxel
            fTreeObj.transform.parent = ChunkManager.getInstance().chunkArray[chunkX, chunkY, chunkZ].chunkObj.transform;
            // Centers the object on the voxel's x and z and stands it on top of the block.
            // Example: voxelSize 1 and block (2,3,4) give local position (2.5, 4, 4.5).
            fTreeObj.localPosition = new Vector3(blockX * voxelSize + voxelSize / 2f, blockY * voxelSize + voxelSize, blockZ * voxelSize + voxelSize / 2f);

            // Stored as Vector3 values that hold whole numbers.
            fTreeObj.GetComponent<TreeFlora>().blockPos = new Vector3(blockX, blockY, blockZ);
            fTreeObj.GetComponent<TreeFlora>().chunkPos = new Vector3(chunkX, chunkY, chunkZ);
            AddTree(fTreeObj.GetComponent<TreeFlora>());
            fTreeObj.GetComponent<TreeFlora>().health = float.Parse(currentFTreeData[6]);

            // Field 7 is the chop-queue flag. AddToChopQue also sets inChopQue, so the tree ends
            // up queued with its flag set.
            if (bool.Parse(currentFTreeData[7]))
            {
                fTreeObj.GetComponent<TreeFlora>().inChopQue = true;
                AddToChopQue(fTreeObj.GetComponent<TreeFlora>());
            }

            // Field 8 (on fire) is read only when the line has more than nine fields.
            if ((currentFTreeData.Length > 9 && bool.Parse(currentFTreeData[8])))
            {
                fTreeObj.GetComponent<TreeFlora>().onFire = true;
            }
            // Init runs only after position, health, queue and fire state are all set.
            fTreeObj.GetComponent<TreeFlora>().Init();

        }

        for (int i = 0; i < shrubAm; i++)
        {
            string shrubData = sr.ReadLine();
            string[] currentShrubData = shrubData.Split('/');
            //load the shrubs

            int chunkX = int.Parse(currentShrubData[0]);
            int chunkY = int.Parse(currentShrubData[1]);
            int chunkZ = int.Parse(currentShrubData[2]);
            int blockX = int.Parse(currentShrubData[3]);
            int blockY = int.Parse(currentShrubData[4]);
            int blockZ = int.Parse(currentShrubData[5]);
            Transform shrubObj = (Transform)Instantiate(this.shrubObject, Vector3.zero, Quaternion.identity);

            //Adjust the position so the shrub stays centered on the voxel
            shrubObj.transform.parent = chunks.GetComponent<ChunkManager>().chunkArray[chunkX, chunkY, chunkZ].chunkObj.transform;
            shrubObj.localPosition = new Vector3(blockX * voxelSize + voxelSize / 2f, blockY * voxelSize + voxelSize, blockZ * voxelSize + voxelSize / 2f);

            shrubObj.GetComponent<Shrub>().blockPos = new Vector3(blockX, blockY, blockZ);
            shrubObj.GetComponent<Shrub>().chunkPos = new Vector3(chunkX, chunkY, chunkZ);
            AddShrub(shrubObj.GetComponent<Shrub>());
            shrubObj.GetComponent<Shrub>().berryCount = int.Parse(currentShrubData[6]);

            // Field 6 is the berry count, and the de-bush flag in field 7 is read only when the
            // line has more than eight fields.
            if (currentShrubData.Length > 8 && bool.Parse(currentShrubData[7]))
            {
                shrubObj.GetComponent<Shrub>().inChopQue = true;
                AddToDeBushQue(shrubObj.GetComponent<Shrub>());
            }
            shrubObj.GetComponent<Shrub>().Init(true);

        }

        string fireData = string.Empty;

        // Every line after the shrubs is a fire position, read until ReadLine returns null at the
        // end of the file.
        while (fireData != null)
        {
            fireData = sr.ReadLine();
            if (fireData == null) break;

            string[] currentFireData = fireData.Split('/');
            Transform fireObj = (Transform)Instantiate(AssetManager.getInstance().fireObj, new Vector3(float.Parse(currentFireData[0]), float.Parse(currentFireData[1]), float.Parse(currentFireData[2])), Quaternion.identity);
            // The int Random.Range excludes its upper bound and is called again at each loop test.
            // With fireExpansion.Length 4, each test draws 1 to 3, so how many leading slots get
            // set varies.
            for (int i = 0; i < UnityEngine.Random.Range(1, fireObj.GetComponent<Fire>().fireExpansion.Length); i++)
            {
                fireObj.GetComponent<Fire>().fireExpansion[i] = true;

            }
            //debug fix
            fireObj.Rotate(-90f, 0, 0);
            fireObj.GetComponent<Fire>().Init(null);
            // AddFire may destroy this new fire if the manager already holds more than 50
            // children.
            AddFire(fireObj);
        }
        sr.Close();
    }



    /// <summary>
    /// Wild grass gathering. Entries whose block is no longer wild grass or that have a non-air
    /// block above are collected during the scan. After the loop they are reset to plain grass and
    /// removed, because the dictionary cannot change while it is being enumerated.
    /// </summary>
    private class WildgrassWorkPool : iPool
    {
        public Dictionary<Coordinate, WorkGatherWildGrass> wildGrass = new Dictionary<Coordinate, WorkGatherWildGrass>();
        /// <summary>
        /// metric comes in as the best value so far. A task is returned only if its priority is
        /// lower, and metric is lowered to it; otherwise null is returned and metric is left
        /// unchanged.
        /// </summary>
        public AWorkTask getWork(ALivingEntity entity, ref float metric)
        {
            List<Coordinate> toRemove = new List<Coordinate>();

            Coordinate unitCoodinate = entity.coordinate;

            WorkGatherWildGrass result = null;
            foreach (KeyValuePair<Coordinate, WorkGatherWildGrass> pair in wildGrass)
            {
                ChunkManager chunkManager = ChunkManager.getInstance();
                IBlock currentBlock = chunkManager.GetBlock(pair.Key);
                IBlock upperBlock = chunkManager.GetBlock(pair.Key + Vector3i.up);
                //sanity check, if wildgrass que is filled with stuff no longer containing wild grass
                if (currentBlock.properties != BlockProperties.BlockWildGrass || upperBlock.properties != BlockProperties.BlockAir)
                {
                    toRemove.Add(pair.Key);
                }

                float currentMetric = pair.Value.getPriority(entity);
                if (currentMetric < metric && entity.canPerformWork(pair.Value))
                {
                    // The busy check comes after the priority and capability tests, so a busy task
                    // is simply skipped.
                    if(pair.Value.isBeingWorked())
                    {
                        continue;
                    }
                    metric = currentMetric;
                    result = pair.Value;

                }
            }

            foreach (Coordinate coord in toRemove)
            {
                ChunkManager.getInstance().SetBlock(coord, BlockProperties.BlockGrass );
                wildGrass.Remove(coord);
            }

            return result;
        }

        /// <summary>
        /// No entries are removed here. They leave through RemoveWildGrass, ClearAll or the block
        /// check in getWork.
        /// </summary>
        public void onComplete(AWorkTask t)
        {
            if (t.completedSuccessfully)
            {

            }
        }
    }
    /// <summary>
    /// Pool for trees designated through AddToChopQue. Entries stay until RemoveFromChopQueue,
    /// RemoveTree, DeStump or ClearAll removes them.
    /// </summary>
    private class TreeWorkPool : iPool
    {
        public Dictionary<TreeFlora, WorkChopTree> trees = new Dictionary<TreeFlora, WorkChopTree>();
        public AWorkTask getWork(ALivingEntity entity, ref float metric)
        {
            Coordinate unitCoodinate = entity.coordinate;

            WorkChopTree result = null;
            foreach (KeyValuePair<TreeFlora, WorkChopTree> pair in trees)
            {
                // A tree marked as being chopped is reopened when its task's unit no longer has
                // that task on its stack. Example: a unit that was interrupted clears the flag and
                // the tree competes again. If the task has no unit, the tree stays skipped.
                if (pair.Key.beingChopped)
                {
                    if (pair.Value.unit != null && !pair.Value.unit.taskStackContains(pair.Value))
                    {
                        pair.Key.beingChopped = false;
                    }
                    else
                    {
                        continue;
                    }
                }

                float currentMetric = pair.Value.getPriority(entity);
                if (currentMetric < metric && entity.canPerformWork(pair.Value))
                {
                    metric = currentMetric;
                    result = pair.Value;

                }
            }


            return result;
        }

        public void onComplete(AWorkTask t)
        {
            if (t.completedSuccessfully)
            {

            }
        }
    }

    /// <summary>
    /// Pool for shrubs designated through AddToDeBushQue, chosen by the lowest task priority.
    /// </summary>
    private class DeBushWorkPool : iPool
    {
        public Dictionary<Shrub, WorkChopShrub> shrubs = new Dictionary<Shrub, WorkChopShrub>();
        public AWorkTask getWork(ALivingEntity entity, ref float metric)
        {
            Coordinate unitCoodinate = entity.coordinate;

            WorkChopShrub result = null;
            foreach (KeyValuePair<Shrub, WorkChopShrub> pair in shrubs)
            {
                // Unlike TreeWorkPool, a task with no unit also counts as stale here. Only
                // beingDeBushed is cleared.
                if (pair.Key.beingDeBushed || pair.Key.beingGathered)
                {
                    if(pair.Value.unit == null || ! pair.Value.unit.taskStackContains(pair.Value))
                    {
                        pair.Key.beingDeBushed = false;
                    }
                    else
                    {
                        continue;
                    }
                }

                float currentMetric = pair.Value.getPriority(entity);
                if (currentMetric < metric && entity.canPerformWork(pair.Value))
                {
                    metric = currentMetric;
                    result = pair.Value;

                }
            }


            return result;
        }

        /// <summary>
        /// A successful WorkChopShrub drops its shrub from the queue. Failed tasks stay queued for
        /// another unit.
        /// </summary>
        public void onComplete(AWorkTask t)
        {
            if (t.completedSuccessfully)
            {
                WorkChopShrub che = t as WorkChopShrub;
                if (che != null)
                {
                    shrubs.Remove(che.getShrub());
                }
            }
        }
    }

    /// <summary>
    /// Makes a WorkChopTree for any tree lazily and caches it per tree, so the same task object is
    /// offered across calls and isBeingWorked reflects who holds it.
    /// </summary>
    private class IndependentTreeWorkPool : iPool
    {
        Dictionary<TreeFlora, WorkChopTree> cache = new Dictionary<TreeFlora, WorkChopTree>();

        public AWorkTask getWork(ALivingEntity entity, ref float metric)
        {
            List<TreeFlora> destroyed = new List<TreeFlora>();
            foreach(TreeFlora f in cache.Keys)
            {
                // Unity's bool conversion is false for a destroyed object. These keys are
                // collected first and then removed, because the dictionary cannot change while it
                // is being enumerated.
                if(!f)
                {
                    destroyed.Add(f);
                }
            }
            foreach(TreeFlora f in destroyed)
            {
                cache.Remove(f);
            }

            Coordinate unitCoodinate = entity.coordinate;
            WorkChopTree result = null;

            foreach (TreeFlora t in TerrainObjectManager.getInstance().treeObjects)
            {
                // Checks are ordered from cheapest to most expensive: health, busy flag, cache
                // lookup, priority, then whether the entity can do the work.
                if (t.health < 90)
                {
                    continue;
                }

                if (t.beingChopped)
                {
                    continue;
                }

                WorkChopTree currentTask;
                if (!cache.TryGetValue(t,out currentTask))
                {
                    currentTask = new WorkChopTree(this, t);
                    cache.Add(t, currentTask);
                }

                float currentMetric = currentTask.getPriority(entity);
                if(currentMetric >= metric)
                {
                    continue;
                }

                if (currentTask.isBeingWorked())
                {
                    continue;
                }

                if(!entity.canPerformWork(currentTask))
                {
                    continue;
                }

                metric = currentMetric;
                result = currentTask;

            }

            return result;
        }

        /// <summary>
        /// A successful chop drops the cached task, so a later call builds a fresh one if the tree
        /// still exists.
        /// </summary>
        public void onComplete(AWorkTask t)
        {
            if (t.completedSuccessfully)
            {
                WorkChopTree chop = t as WorkChopTree;
                if (chop != null)
                {
                    cache.Remove(chop.getTree());
                }
            }
        }
    }

    /// <summary>
    /// Berry foraging. Instead of task priority it uses straight-line distance as the metric and
    /// builds a new WorkForageShrub for the winner on each call.
    /// </summary>
    private class ForageShrubWorkPool : iPool
    { 
        public AWorkTask getWork(ALivingEntity entity, ref float metric)
        {
            Coordinate unitCoodinate = entity.coordinate;
            Shrub closestShrub = null;

            foreach (Shrub shrub in TerrainObjectManager.getInstance().shrubObjects)
            {
                //can only gather if the shrub has food
                if(shrub.berryCount <=0)
                {
                    continue;
                }
                if (shrub.beingGathered || shrub.beingDeBushed)
                {
                    continue;
                }
                // Example: a shrub at absolute (10,0,0) and a unit at (7,0,4) are 5 apart; the
                // shrub wins only if 5 is below the incoming metric.
                float distance = Vector3.Distance(Coordinate.FromChunkBlock(shrub.chunkPos, shrub.blockPos).absolute, unitCoodinate.absolute);
                if (distance < metric)
                {
                    metric = distance;
                    closestShrub = shrub;
                }
            }
            if (closestShrub == null) return null;//no result found

            return new WorkForageShrub(this, closestShrub);
        }

        /// <summary>
        /// Completion changes nothing here; the shrub's own fields are left as they are.
        /// </summary>
        public void onComplete(AWorkTask t)
        {
            if (t.completedSuccessfully)
            {
                WorkForageShrub sh = t as WorkForageShrub;
                if (sh != null)
                {
                }
            }
        }
    }


    /// <summary>
    /// Binary save section. Every record is a ushort byte length followed by a payload that starts
    /// with a type string: "TreeFlora" and "Shrub" payloads come from each object's own Save, and
    /// fire children are written here as "Child" plus three floats.
    /// </summary>
    class TerrainObjectData : ISaveSection
    {
        private static Dictionary<string, int> gd;
        TerrainObjectManager parent;

        public TerrainObjectData(TerrainObjectManager parent)
        {
            this.parent = parent;
        }
        public float priority
        {
            get
            {
                return -50;
            }
        }

        /// <summary>
        /// Stamps version 1, which Load uses to choose LoadVersion1.
        /// </summary>
        public void Save(Stream stream,out ushort version)
        {
            version = 1;
            MemoryStream ms;
            foreach(TreeFlora t in parent.treeObjects)
            {
                ms = new MemoryStream();
                t.Save(ms);
                // Each record is built in its own MemoryStream so its length is known and can be
                // written as the prefix before the bytes are copied across.
                SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)ms.Length));
                ms.Seek(0, SeekOrigin.Begin);
                SaveHelper.CopyStream(ms, stream);
            }

            foreach (Shrub s in parent.shrubObjects)
            {
                ms = new MemoryStream();
                s.Save(ms);
                SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)ms.Length));
                ms.Seek(0, SeekOrigin.Begin);
                SaveHelper.CopyStream(ms, stream);
            }

            foreach (Transform child in parent.transform)
            {
                ms = new MemoryStream();
                // This tag must match the "Child" case in LoadVersion1.
                SaveHelper.WriteBytes(ms,SaveHelper.GetBytes("Child"));
                SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(child.position.x));
                SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(child.position.y));
                SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(child.position.z));
                
                SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)ms.Length));
                ms.Seek(0, SeekOrigin.Begin);
                SaveHelper.CopyStream(ms, stream);
            }

        }
        /// <summary>
        /// A null stream or an unknown version leaves the scene untouched.
        /// </summary>
        public void Load(Stream stream, ushort version)
        {
            if (stream == null) return;
            switch (version)
            {
                case 1:
                    LoadVersion1(stream);
                    break;
                default:
                    break;
            }
            
        }

        private void LoadVersion1(Stream stream)
        {
            // Reads records until the stream ends. Each record's bytes go into a fresh
            // MemoryStream, the type tag is peeked and the stream rewound, so a component's Load
            // reads the record from its start, tag included.
            while(stream.Position < stream.Length)
            {
                ushort count = SaveHelper.GetUInt16(stream);
                MemoryStream ms = new MemoryStream();
                byte[] block = new byte[count];
                stream.Read(block, 0, count);
                SaveHelper.WriteBytes(ms, block);
                ms.Seek(0, SeekOrigin.Begin);
                String type = SaveHelper.GetString(ms);
                ms.Seek(0, SeekOrigin.Begin);
                switch(type)
                {
                    case "TreeFlora":
                        // The prefab is created at the origin; the component's Load reads the rest
                        // of the record from ms.
                        Transform fTreeObj = (Transform)Instantiate(parent.treeObject, Vector3.zero, Quaternion.identity);
                        fTreeObj.GetComponent<TreeFlora>().Load(ms);
                        break;
                    case "Shrub":
                        Transform shrubObj = (Transform)Instantiate(parent.shrubObject, Vector3.zero, Quaternion.identity);
                        shrubObj.GetComponent<Shrub>().Load(ms);
                        break;
                    case "Child":
                        // Skips the "Child" tag. C# evaluates arguments left to right, so the
                        // three GetSingle calls read x, y and z in the order Save wrote them.
                        SaveHelper.GetString(ms);
                        Transform fireObj = (Transform)Instantiate(AssetManager.getInstance().fireObj, new Vector3(SaveHelper.GetSingle(ms), SaveHelper.GetSingle(ms), SaveHelper.GetSingle(ms)), Quaternion.identity);
                        // Same random fire expansion as LoadGame: the upper bound is drawn again
                        // at every loop test.
                        for (int i = 0; i < UnityEngine.Random.Range(1, fireObj.GetComponent<Fire>().fireExpansion.Length); i++)
                        {
                            fireObj.GetComponent<Fire>().fireExpansion[i] = true;

                        }
                        //debug fix
                        fireObj.Rotate(-90f, 0, 0);
                        fireObj.GetComponent<Fire>().Init(null);
                        // Goes through AddFire, so the 50-child cap also applies to loaded fires.
                        parent.AddFire(fireObj);
                        break;
                    default:
                        break;
                }
            }
            

        }
    }
}
