/*
 * Builds a 256×256 world map from seeded noise, bakes it into color, height and resource textures,
 * turns those into a 256×32×256 grid of MapData cells and block meshes, and drives the camera that
 * views the result. CreateWorldMap retries continent seeds until a land check passes, writes every
 * texture, then calls CreateMapMesh. CreateMapMesh reads those textures back to fill mapArray and
 * emits faces through the Create*Face and UVMapFace helpers, which share the newVertices,
 * newTriangles and newUVs buffers. Start must run first because it allocates the textures. While
 * showMap and controlMap are set, Update runs MapControls, which moves the camera in the mode
 * chosen by View3D or View2D and, when startLoc is set, runs the cursor ray march in StartLocation
 * and PickSelect.
 */
using UnityEngine;
using System.Collections.Generic;
using CoherentNoise.Generation.Fractal;
using CoherentNoise.Generation.Modification;
using CoherentNoise;
using System;

public class MapManager : AManager<MapManager> 
{	
	public Generator noiseGenerator;
	/// <summary>
	/// Rebuilt on every seed attempt in CreateWorldMap; trees and rivers are sampled per pixel into
	/// treeTex and riverTex.
	/// </summary>
	public Generator treeGenerator;
	public Generator riverGenerator;

	/// <summary>
	/// Continent noise cut at 0.5 and baked into coastalTex; CreateMapMesh flags a land cell as
	/// coast where that texture's red channel is below 0.5.
	/// </summary>
	public Generator coastal;
	
	/// <summary>
	/// Resource layers: each is pink noise passed through ScaleShift(0.5, 0.5) and stored as
	/// grayscale in the matching mineralMap_ or animalMap_ texture.
	/// </summary>
	public Generator mineralTinNoise;
	public Generator mineralCoalNoise;
	public Generator mineralCopperNoise;
	public Generator mineralIronNoise;

	public Generator animalChickenNoise;
	public Generator animalBoarNoise;
	public Generator animalSheepNoise;
	
	/// <summary>
	/// 256×256 color map written pixel by pixel; texture2 is its 1024×1024 upscale, which is what
	/// colorMaterial shows.
	/// </summary>
	public Texture2D texture;
	public Texture2D texture2;
	/// <summary>
	/// Grayscale snapshots of the tree, river and coastal noise, read back per column by
	/// CreateMapMesh.
	/// </summary>
	public Texture2D treeTex;
	public Texture2D riverTex;
	public Texture2D coastalTex;

	
	public Material colorMaterial;
	
	public bool showMap;
	
	public float continentFrequency;
	public float continentPersistence;
	
	/// <summary>
	/// Reassigned on every attempt and once more after the loop, so after CreateWorldMap it holds
	/// the mountain seed, not the continent seed.
	/// </summary>
	public int seed;
	
	/// <summary>
	/// Set on the mountain RidgeNoise; mountainPersistence feeds its Exponent property.
	/// </summary>
	public float mountainFrequency;
	public float mountainPersistence;
	public float mountainOffset;
	public float mountainGain;

	/// <summary>
	/// Palette sampled at column (int)(64*colorInd): row 15 gives ground color and row 11 gives
	/// tree color.
	/// </summary>
	public Texture2D terrainColors;
	/// <summary>
	/// Red channel is terrain height in 0..1; CreateMapMesh makes layer y land when height &gt;=
	/// y/32.
	/// </summary>
	public Texture2D terrainHeightmap;
	
	/// <summary>
	/// The 25 mesh tiles; tile i covers grid column i%5 and row i/5.
	/// </summary>
	public Transform[] mapMesh;
	
	/// <summary>
	/// Indexed [x, y, z], with y as the height layer 0..31 and x, z matching texture pixels.
	/// </summary>
	public MapData[,,] mapArray;
	
	/// <summary>
	/// Scratch buffers filled by the face helpers and flushed into one tile's mesh at a time; every
	/// face adds four entries to both vertices and UVs.
	/// </summary>
	public List<Vector3> newVertices;
	public List<int> newTriangles;
	public List<Vector2> newUVs;
	
	public Transform mapCamera;
	public Transform sun;

	/// <summary>
	/// Tracks Time.realtimeSinceStartup so MapControls computes its own frame delta regardless of
	/// Time.timeScale.
	/// </summary>
	public float _timeAtLastFrame = 0f;
	/// <summary>
	/// Seconds the right mouse button has been held; rotation only starts once it passes 0.25.
	/// </summary>
	public float rightClickCounter;
	public bool cameraRotate;
	/// <summary>
	/// SmoothDamp velocity state; newPosition is the smoothed position written back to the
	/// transform each frame.
	/// </summary>
	public Vector3 posVelocity;
	public Vector3 newPosition;
	
	public Transform selector;
	
	/// <summary>
	/// Set by ShowMap when starting is true, which makes MapControls run StartLocation every frame.
	/// </summary>
	public bool startLoc;
	public bool fullMap;

	/// <summary>
	/// Chooses between the perspective (rotate, pan, dolly) and orthographic (pan, size zoom)
	/// branches of MapControls.
	/// </summary>
	public bool map3D;

	public bool controlMap;
	
	//rivermap curve
	public AnimationCurve riverCurve;

	public Texture2D mineralMap_copper;
	public Texture2D mineralMap_tin;
	public Texture2D mineralMap_iron;
	public Texture2D mineralMap_coal;

	public Texture2D animalMap_boar;
	public Texture2D animalMap_chicken;
	public Texture2D animalMap_sheep;


	// Use this for initialization
	void Start () 
	{			
		// Textures are allocated here, so CreateWorldMap fails on them unless Start has already
		// run.
		texture = new Texture2D(256,256);
		treeTex = new Texture2D(256,256);
		riverTex = new Texture2D(256,256);
		coastalTex = new Texture2D(256,256);

		texture2 = new Texture2D(1024,1024);

		mineralMap_copper = new Texture2D(256,256);
		mineralMap_tin = new Texture2D(256,256);
		mineralMap_iron = new Texture2D(256,256);
		mineralMap_coal = new Texture2D(256,256);

		animalMap_boar = new Texture2D(256,256);
		animalMap_chicken = new Texture2D(256,256);
		animalMap_sheep = new Texture2D(256,256);

		// Point filtering keeps each map cell a hard-edged block of color when magnified.
		texture.filterMode = FilterMode.Point;
		texture2.filterMode = FilterMode.Point;

		terrainHeightmap = new Texture2D(256,256);
		terrainHeightmap.filterMode = FilterMode.Point;

		rightClickCounter = 0f;

		map3D = false;

		// Seeding the smoothed position with the current one stops the first SmoothDamp from
		// pulling the map toward the origin.
		newPosition = transform.position;

		controlMap = true;
	}

	// Update is called once per frame
	void Update () 
	{
		if(showMap && controlMap)
		{
			MapControls();
		}    
	}
	
	public void Free()
	{
		// Destroys only this component, not its GameObject.
		Destroy(this);
	}
	
	public void CreateWorldMap()
	{
		// A fresh grid on every call; its cells are created later by CreateMapMesh.
		mapArray = new MapData[256,32,256];

		Generator _pinkContinents = null;
		Generator _binary = null;
		Generator _coast = null;
		
		float countrycheck = 0f;

		// Reject loop: five random points in the middle of the map (coordinates 51.2..204.8) are
		// tested against the land mask, each hit adding 0.2, so at least four of five must be land
		// (0.8) because three gives only 0.6.
		while(countrycheck < 0.75f)
		{
			countrycheck = 0;
			// Random.Range with ints excludes the upper bound, so the seed is (50..249)×(99..698),
			// between 4950 and 173802.
			seed = UnityEngine.Random.Range(50, 250)*UnityEngine.Random.Range(99, 699);
			PinkNoise pinkContinents = new PinkNoise(seed);
			pinkContinents.Frequency = continentFrequency;
			pinkContinents.Persistence = continentPersistence;
			_pinkContinents = pinkContinents;
			
			// Three masks are cut from the same continent noise at thresholds 0.5, 0.4 and 0.2:
			// coastal for the coast flag, _binary for land and _coast for shallow water.
			coastal = new Binarize(_pinkContinents,0.5f);
			
			_binary = new Binarize(_pinkContinents, 0.4f);
			
			_coast = new Binarize(_pinkContinents, 0.2f);

			// Each layer below gets its own seed, the continent seed times a fresh random factor,
			// so layers differ while still changing with the attempt.
			treeGenerator = new PinkNoise(seed*UnityEngine.Random.Range(99, 699));
			(treeGenerator as PinkNoise).Frequency = 0.03f;
			(treeGenerator as PinkNoise).Persistence = 0.055f;
			// Adds 0.1 to the tree noise, so more land pixels pass the tree > 0 test.
			treeGenerator = NoiseEx.ScaleShift(treeGenerator, 1, 0.1f);


			riverGenerator = new RidgeNoise(seed/2);
			(riverGenerator as RidgeNoise).Frequency = 0.01f;
			(riverGenerator as RidgeNoise).Exponent = 2f;
			(riverGenerator as RidgeNoise).Offset = 0.5f;
			(riverGenerator as RidgeNoise).Gain = 1f;
			// riverCurve reshapes the ridge values; land pixels with a curved value >= 0.065
			// become water, and CreateMapMesh marks river where the gray value exceeds 0.02.
			riverGenerator = NoiseEx.Curve(riverGenerator, riverCurve);

			mineralCopperNoise  = new PinkNoise(seed*UnityEngine.Random.Range(99, 699));
			(mineralCopperNoise as PinkNoise).Frequency = 0.015f;
			(mineralCopperNoise as PinkNoise).OctaveCount = 12;
			(mineralCopperNoise as PinkNoise).Persistence = 0.53f;
			// Maps a value v to 0.5*v + 0.5, so a source in -1..1 becomes 0..1 and fits a color
			// channel.
			mineralCopperNoise = NoiseEx.ScaleShift(mineralCopperNoise, 0.5f, 0.5f);

			mineralIronNoise  = new PinkNoise(seed*UnityEngine.Random.Range(99, 699));
			(mineralIronNoise as PinkNoise).Frequency = 0.015f;
			(mineralIronNoise as PinkNoise).OctaveCount = 12;
			(mineralIronNoise as PinkNoise).Persistence = 0.53f;
			mineralIronNoise = NoiseEx.ScaleShift(mineralIronNoise, 0.5f, 0.5f);

			mineralCoalNoise  = new PinkNoise(seed*UnityEngine.Random.Range(99, 699));
			(mineralCoalNoise as PinkNoise).Frequency = 0.015f;
			(mineralCoalNoise as PinkNoise).OctaveCount = 12;
			(mineralCoalNoise as PinkNoise).Persistence = 0.53f;
			mineralCoalNoise = NoiseEx.ScaleShift(mineralCoalNoise, 0.5f, 0.5f);

			mineralTinNoise  = new PinkNoise(seed*UnityEngine.Random.Range(99, 699));
			(mineralTinNoise as PinkNoise).Frequency = 0.015f;
			(mineralTinNoise as PinkNoise).OctaveCount = 12;
			(mineralTinNoise as PinkNoise).Persistence = 0.53f;
			mineralTinNoise = NoiseEx.ScaleShift(mineralTinNoise, 0.5f, 0.5f);

			animalSheepNoise  = new PinkNoise(seed*UnityEngine.Random.Range(99, 699));
			(animalSheepNoise as PinkNoise).Frequency = 0.01f;
			(animalSheepNoise as PinkNoise).OctaveCount = 12;
			(animalSheepNoise as PinkNoise).Persistence = 0.53f;
			animalSheepNoise = NoiseEx.ScaleShift(animalSheepNoise, 0.5f, 0.5f);

			animalChickenNoise  = new PinkNoise(seed*UnityEngine.Random.Range(99, 699));
			(animalChickenNoise as PinkNoise).Frequency = 0.01f;
			(animalChickenNoise as PinkNoise).OctaveCount = 12;
			(animalChickenNoise as PinkNoise).Persistence = 0.53f;
			animalChickenNoise = NoiseEx.ScaleShift(animalChickenNoise, 0.5f, 0.5f);

			animalBoarNoise  = new PinkNoise(seed*UnityEngine.Random.Range(99, 699));
			(animalBoarNoise as PinkNoise).Frequency = 0.01f;
			(animalBoarNoise as PinkNoise).OctaveCount = 12;
			(animalBoarNoise as PinkNoise).Persistence = 0.53f;
			animalBoarNoise = NoiseEx.ScaleShift(animalBoarNoise, 0.5f, 0.5f);


			if(_binary.GetValue(UnityEngine.Random.Range(256*0.2f,256*0.8f),UnityEngine.Random.Range(256*0.2f,256*0.8f), 0) > 0.5f)
			{
				countrycheck += 0.2f;
			}
			
			if(_binary.GetValue(UnityEngine.Random.Range(256*0.2f,256*0.8f),UnityEngine.Random.Range(256*0.2f,256*0.8f), 0) > 0.5f)
			{
				countrycheck += 0.2f;
			}
			
			if(_binary.GetValue(UnityEngine.Random.Range(256*0.2f,256*0.8f),UnityEngine.Random.Range(256*0.2f,256*0.8f), 0) > 0.5f)
			{
				countrycheck += 0.2f;
			}
			
			if(_binary.GetValue(UnityEngine.Random.Range(256*0.2f,256*0.8f),UnityEngine.Random.Range(256*0.2f,256*0.8f), 0) > 0.5f)
			{
				countrycheck += 0.2f;
			}
			
			if(_binary.GetValue(UnityEngine.Random.Range(256*0.2f,256*0.8f),UnityEngine.Random.Range(256*0.2f,256*0.8f), 0) > 0.5f)
			{
				countrycheck += 0.2f;
			}
			
			// Logs each attempt's score, so a run that needs many seeds shows one line per try.
			Debug.Log(countrycheck);
		}
		
		// A separate seed for the mountains, so relief does not follow the continent shape.
		seed = UnityEngine.Random.Range (50,250)*UnityEngine.Random.Range (99,699);

		//mountains
		RidgeNoise ridgeNoise = new RidgeNoise(seed);
		ridgeNoise.Frequency = mountainFrequency;
		ridgeNoise.Exponent = mountainPersistence;
		ridgeNoise.Offset = mountainOffset;
		ridgeNoise.Gain = mountainGain;
		Generator ridgeNoiseG = ridgeNoise;
		
		// Applies a gain of -0.3 to the ridge output; the result is multiplied by the continent
		// noise to pick color and height.
		ridgeNoiseG = NoiseEx.Gain(ridgeNoiseG, -0.3f);
		
	
		
		
		// Each pixel starts as deep water, and later branches overwrite it in order: shallow
		// water, then on land either river water or terrain.
		for(int x = 0; x < texture.width; x++)
		{
			for(int y = 0; y < texture.height; y++)
			{

				float tempX = x;
				float tempY = y;

				float binary = _binary.GetValue(tempX,tempY, 0);
				float coast =  _coast.GetValue(tempX,tempY, 0);
				float ridge = ridgeNoiseG.GetValue(tempX,tempY, 0);
				float pink = _pinkContinents.GetValue(tempX,tempY, 0);

				float tree =  treeGenerator.GetValue(tempX,tempY, 0);
				float coastal = this.coastal.GetValue(tempX,tempY, 0);
				float river = riverGenerator.GetValue(tempX,tempY, 0);

				float copper = mineralCopperNoise.GetValue(tempX,tempY, 0);
				float iron = mineralIronNoise.GetValue(tempX,tempY, 0);
				float tin = mineralTinNoise.GetValue(tempX,tempY, 0);
				float coal = mineralCoalNoise.GetValue(tempX,tempY, 0);

				float sheep = animalSheepNoise.GetValue(tempX,tempY, 0);
				float chicken = animalChickenNoise.GetValue(tempX,tempY, 0);
				float boar = animalBoarNoise.GetValue(tempX,tempY, 0);

				texture.SetPixel(x,y,new Color(0.317f,0.5294f,0.898f,1));
				// Water pixels keep height 0.15, which CreateMapMesh turns into solid layers 0..4
				// because 4/32 = 0.125 <= 0.15 < 5/32.
				terrainHeightmap.SetPixel(x,y,new Color(0.15f,0.15f,0.15f,1));
				
				if(coast > 0.5f)
				{
					texture.SetPixel(x,y,new Color(0.5686f,0.8313f,0.98034f,1));
					terrainHeightmap.SetPixel(x,y,new Color(0.15f,0.15f,0.15f,1));
				}
				
				if(binary > 0.5 )
				{
					if(river >= 0.065f) 
					{
						texture.SetPixel(x,y,new Color(0.5686f,0.8313f,0.98034f,1));
						terrainHeightmap.SetPixel(x,y,new Color(0.15f,0.15f,0.15f,1));
					}
					else
					{
						// colorInd drives both color and height: ridge 0.5 and pink 0.6 give 0.5,
						// so palette column 32 and height gray 0.5, which becomes land layers
						// 0..16.
						float colorInd =  (ridge*pink + 0.2f);
						texture.SetPixel(x,y, terrainColors.GetPixel((int)(64*colorInd), 15));
						terrainHeightmap.SetPixel(x,y,new Color(colorInd,colorInd,colorInd,1));

						if(tree > 0)
						{
							// Tree strength is snapped to even tenths: tree 0.47 gives 4, stays 4
							// and becomes 0.4; tree 0.35 gives 3, rounds up to 4 and also becomes
							// 0.4, a 40% tree-color blend.
							float treeInd = Mathf.Floor(tree*10);
							treeInd = treeInd + treeInd%2;
							treeInd = treeInd/10;
							Color treeColor = terrainColors.GetPixel((int)(64*colorInd), 11)*(treeInd) + texture.GetPixel(x,y)*(1-treeInd);
							texture.SetPixel(x,y,treeColor);
						}
					}
				}

				// Resource maps are written for every pixel, water included.
				mineralMap_copper.SetPixel(x,y, new Color(copper,copper,copper,1));
				mineralMap_tin.SetPixel(x,y, new Color(tin,tin,tin,1));
				mineralMap_coal.SetPixel(x,y, new Color(coal,coal,coal,1));
				mineralMap_iron.SetPixel(x,y, new Color(iron,iron,iron,1));

				animalMap_boar.SetPixel(x,y, new Color(boar,boar,boar,1));
				animalMap_sheep.SetPixel(x,y, new Color(sheep,sheep,sheep,1));
				animalMap_chicken.SetPixel(x,y, new Color(chicken,chicken,chicken,1));


				treeTex.SetPixel(x,y,new Color(tree,tree,tree,1));
				riverTex.SetPixel(x,y,new Color(river,river,river,1));
				coastalTex.SetPixel(x,y,new Color(coastal,coastal,coastal,1));
				
			}
		}
		
		// Apply uploads the edited pixels to the GPU so the textures can be rendered.
		texture.Apply();
		treeTex.Apply();
		riverTex.Apply();
		coastalTex.Apply();

		mineralMap_copper.Apply();
		mineralMap_coal.Apply();
		mineralMap_tin.Apply();
		mineralMap_iron.Apply();

		animalMap_boar.Apply();
		animalMap_chicken.Apply();
		animalMap_sheep.Apply();
		
		// The 256 map is upscaled to 1024 for the material; each source pixel covers a 4×4 block.
		texture2 = ScaleTexture(texture,1024,1024);
		texture2.filterMode = FilterMode.Point;
		
		terrainHeightmap.Apply();

		colorMaterial.mainTexture = texture2;
		
		// Must follow the texture writes, because CreateMapMesh reads terrainHeightmap and the
		// resource textures to build the grid.
		CreateMapMesh();
		
		
		
		
	}
	
	public void CreateMapMesh()
	{

		for(int x = 0; x < 256; x++)
		{
			for(int z = 0; z < 256; z++)
			{
				for(int y = 0; y < 32; y++)
				{
					
					// Every cell in the grid gets a MapData, land or not, so later lookups never
					// see a null entry.
					mapArray[x,y,z] = new MapData();
					
					mapArray[x,y,z].position = new Vector3(x,y,z);

					mapArray[x,y,z].mine_coal = mineralMap_coal.GetPixel(x,z).r;
					mapArray[x,y,z].mine_copper = mineralMap_copper.GetPixel(x,z).r;
					mapArray[x,y,z].mine_iron = mineralMap_iron.GetPixel(x,z).r;
					mapArray[x,y,z].mine_tin = mineralMap_tin.GetPixel(x,z).r;
					mapArray[x,y,z].animals_boar = animalMap_boar.GetPixel(x,z).r;
					mapArray[x,y,z].animals_chicken = animalMap_chicken.GetPixel(x,z).r;
					mapArray[x,y,z].animals_sheep = animalMap_sheep.GetPixel(x,z).r;

					float height = terrainHeightmap.GetPixel(x,z).r;

					// Layer threshold is y/32: height 0.5 makes y 0..16 land because 16*0.03125 =
					// 0.5.
					if(height >= y*0.03125f)
					{
						mapArray[x,y,z].land = true;
						// Tree density is lifted into 0.3..1.0; Forest needs more than 0.8, which
						// is a raw tree value above about 0.714.
						mapArray[x,y,z].trees = treeTex.GetPixel(x,z).r*0.7f + 0.3f;

						mapArray[x,y,z].coast = coastalTex.GetPixel(x,z).r < 0.5f;

						if(mapArray[x,y,z].trees > 0.8)
						{
							mapArray[x,y,z].biome = "Forest";
						}
						else
						{
							mapArray[x,y,z].biome = "Grassland";
						}

						// Typography bands by layer: 21..31 is 2, 13..20 is 1, and lower land is
						// 0.
						if(y > 20)
						{
							mapArray[x,y,z].typography = 2;
						}
						else if(y > 12)
						{
							mapArray[x,y,z].typography = 1;
						}
						else
						{
							mapArray[x,y,z].typography = 0;
						}

						if(riverTex.GetPixel(x,z).grayscale > 0.02f)
						{
							mapArray[x,y,z].river = true;
						}
					}

					// Layers 0..5 become Marine with no trees whether or not they are land, which
					// covers the solid water floor at layers 0..4.
					if(y <= 5)
					{
						mapArray[x,y,z].biome = "Marine";
						mapArray[x,y,z].typography = 3;
						mapArray[x,y,z].trees = 0;
					}
				}
			}
		}


		
		// Tile i spans x from (i%5)*51 and z from (i/5)*51, 51 cells each; tile 7 covers x
		// 102..152 and z 51..101, and all tiles together cover 0..254.
		for(int i = 0; i < 25; i++)
		{

			newVertices.Clear();
			newTriangles.Clear();
			
			// The mesh is cleared through .mesh and then refilled through sharedMesh.
			mapMesh[i].GetComponent<MeshFilter>().mesh.Clear();
			Mesh mesh = mapMesh[i].GetComponent<MeshFilter>().sharedMesh;

			Vector3 meshPos = mapMesh[i].transform.position;
			
			mapMesh[i].renderer.material = colorMaterial;
			
			for(int x = 0 + (i%5)*51; x < 51 + (i%5)*51; x++)
			{
				for(int z = 0 + (i/5)*51; z < 51 + (i/5)*51; z++)
				{
					for(int y = 0; y < 32; y++)
					{
						if(mapArray[x,y,z].land == true)
						{
							// A top face is emitted only when the cell above is not land or the
							// cell is on the top layer, so buried cells add no geometry.
							if(y != 31 && mapArray[x,y+1,z].land == false || y == 31)
							{
								CreateTopFace(new Vector3(0,0,0),x,y,z);
								// Called after every face so newUVs stays the same length as
								// newVertices, four entries per face.
								UVMapFace(x,z);
							}
							if(x != 0 + (i%5)*64 && mapArray[x-1,y,z].land == false || x == 0 + (i%5)*64)
							{
								CreateLeftFace(new Vector3(0,0,0),x,y,z);
								UVMapFace(x,z);
							}
							if(x != 63 + (i%5)*64 && mapArray[x+1,y,z].land == false || x == 63 + (i%5)*64)
							{
								CreateRightFace(new Vector3(0,0,0),x,y,z);
								UVMapFace(x,z);
							}
							if(z != 0 + (i/5)*64 && mapArray[x,y,z-1].land == false || z == 0 + (i/5)*64)
							{
								CreateFrontFace(new Vector3(0,0,0),x,y,z);
								UVMapFace(x,z);
							}
							if(z != 63 + (i/5)*64 && mapArray[x,y,z+1].land == false || z == 63 + (i/5)*64)
							{
								CreateBackFace(new Vector3(0,0,0),x,y,z);
								UVMapFace(x,z);
							}

						}
					}
				}
			}
			
			// Vertices are assigned before triangles because Unity checks triangle indices against
			// the current vertex count.
			mesh.vertices = newVertices.ToArray();
			mesh.triangles = newTriangles.ToArray();
			mesh.uv = newUVs.ToArray();
			
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			// Buffers are emptied so the next tile starts with vertex index 0.
			newVertices.Clear();
			newTriangles.Clear();
			newUVs.Clear();
		}
	}	

	/// <summary>
	/// Perspective view: the map root sits at x 1000 with the camera 6.9 up and 7.63 back, tilted
	/// 42° down.
	/// </summary>
	public void View3D()
	{
		map3D = true;

		transform.position = new Vector3(1000f, 0f, -1.7f);
		newPosition = new Vector3(1000f, 0f, -1.7f);
		transform.eulerAngles = new Vector3(0,0,0);

		mapCamera.transform.localPosition = new Vector3(0,6.9f, -7.63f);
		mapCamera.transform.eulerAngles = new Vector3(42,0,0);

		mapCamera.camera.isOrthoGraphic = false;
    }

	/// <summary>
	/// Top-down orthographic view from height 950 at the smallest allowed size, 2.
	/// </summary>
	public void View2D()
	{
		map3D = false;
		
		transform.position = new Vector3(1000f, 0f, 0f);
		newPosition = new Vector3(1000f, 0f, 0f);
		transform.eulerAngles = new Vector3(0,0,0);
		
		mapCamera.transform.localPosition = new Vector3(0,950,0);
		mapCamera.transform.eulerAngles = new Vector3(90,0,0);

		mapCamera.camera.isOrthoGraphic = true;
		mapCamera.camera.orthographicSize = 2f;
	}

	/// <summary>
	/// Cells are 0.05-unit cubes: cell (10, 3, 20) has its corner at (0.5, 0.15, 1.0), and its top
	/// face lies at y 0.2.
	/// </summary>
	public void CreateTopFace(Vector3 pos,int x,int y, int z)
	{
		Vector3 v1 = new Vector3( 0, 0.05f, 0.00f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v2 = new Vector3( 0, 0.05f, 0.05f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v3 = new Vector3( 0.05f, 0.05f, 0.05f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v4 = new Vector3( 0.05f, 0.05f, 0.00f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		
		newVertices.Add(v1);
		newVertices.Add(v2);
		newVertices.Add(v3);
		newVertices.Add(v4);
		
		int vertexAmount = newVertices.Count;
		
		// Indices are taken from the count after the four adds, so n-4..n-1 are exactly this
		// face's vertices, split into triangles (0,1,2) and (2,3,0).
		newTriangles.Add(vertexAmount-4);
		newTriangles.Add(vertexAmount-3); 
		newTriangles.Add(vertexAmount-2); 
		
		newTriangles.Add(vertexAmount-2); 
		newTriangles.Add(vertexAmount-1); 
		newTriangles.Add(vertexAmount-4); 
	}

	public void CreateLeftFace(Vector3 pos,int x, int y, int z)
	{
		Vector3 v1 = new Vector3( 0, 0.05f, 0.00f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v2 = new Vector3( 0, 0.05f, 0.05f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v3 = Vector3.zero + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v4 = new Vector3( 0, 0.00f, 0.05f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		
		// Vertices are added in a face-specific order so the same two-triangle index pattern forms
		// this side's quad.
		newVertices.Add(v4);
		newVertices.Add(v2);
		newVertices.Add(v1);
		newVertices.Add(v3);
		
		int vertexAmount = newVertices.Count;
		
		newTriangles.Add(vertexAmount-4);
		newTriangles.Add(vertexAmount-3);
		newTriangles.Add(vertexAmount-2);
		
		newTriangles.Add(vertexAmount-2);
		newTriangles.Add(vertexAmount-1);
		newTriangles.Add(vertexAmount-4);
	}
	
	public void CreateRightFace(Vector3 pos,int x, int y, int z)
	{
		Vector3 v1 = new Vector3( 0.05f, 0.05f, 0.05f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v2 = new Vector3( 0.05f, 0.05f, 0.00f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v3 = new Vector3( 0.05f, 0.00f, 0.05f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v4 = new Vector3( 0.05f, 0.00f, 0.00f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		
		newVertices.Add(v4);
		newVertices.Add(v2);
		newVertices.Add(v1);
		newVertices.Add(v3);
		
		int vertexAmount = newVertices.Count;
		
		newTriangles.Add(vertexAmount-4);
		newTriangles.Add(vertexAmount-3);
		newTriangles.Add(vertexAmount-2);
		
		newTriangles.Add(vertexAmount-2);
		newTriangles.Add(vertexAmount-1);
		newTriangles.Add(vertexAmount-4);
	}
	
	public void CreateFrontFace(Vector3 pos,int x, int y, int z)
	{
		Vector3 v1 = new Vector3( 0, 0.05f, 0.00f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v2 = new Vector3( 0.05f, 0.05f, 0.00f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v3 = new Vector3( 0, 0.00f, 0.00f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v4 = new Vector3( 0.05f, 0, 0.00f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		
		newVertices.Add(v3);
		newVertices.Add(v1);
		newVertices.Add(v2);
		newVertices.Add(v4);
		
		int vertexAmount = newVertices.Count;
		
		newTriangles.Add(vertexAmount-4);
		newTriangles.Add(vertexAmount-3);
		newTriangles.Add(vertexAmount-2);
		
		newTriangles.Add(vertexAmount-2);
		newTriangles.Add(vertexAmount-1);
		newTriangles.Add(vertexAmount-4);
	}
	
	public void CreateBackFace(Vector3 pos,int x, int y, int z)
	{
		Vector3 v1 = new Vector3( 0, 0.05f, 0.05f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v2 = new Vector3( 0.05f, 0.05f, 0.05f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v3 = new Vector3( 0, 0.00f, 0.05f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		Vector3 v4 = new Vector3( 0.05f, 0, 0.05f) + pos + new Vector3( x*0.05f, y*0.05f, z*0.05f );
		
		newVertices.Add(v4);
		newVertices.Add(v2);
		newVertices.Add(v1);
		newVertices.Add(v3);
		
		int vertexAmount = newVertices.Count;
		
		newTriangles.Add(vertexAmount-4);
		newTriangles.Add(vertexAmount-3);
		newTriangles.Add(vertexAmount-2);
		
		newTriangles.Add(vertexAmount-2);
		newTriangles.Add(vertexAmount-1);
		newTriangles.Add(vertexAmount-4);
	}
	
	public void UVMapFace(float x, float y)
	{
		// All four corners share one UV near the cell's corner texel in the upscaled map, so each
		// face is a flat color: cell x 128, z 64 gives (0.501, 0.251).
		Vector2 v1 = new Vector2( x/256.0f+0.001f,y/256.0f+0.001f );
		
		newUVs.Add(v1);
		newUVs.Add(v1);
		newUVs.Add(v1);
		newUVs.Add(v1);
	}
	
	/// <summary>
	/// Fills each destination pixel i with source.GetPixel(i/4, i/4096); with a 1024-wide target
	/// and the default Repeat wrap mode, i = 5000 (row 4, column 904) reads x 1250, which wraps to
	/// 226 = 904/4, and y 1 = 4/4.
	/// </summary>
	private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight) {
		Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
		
		Color[] rpixels = result.GetPixels(0);
		for(int i = 0; i < rpixels.Length;i++)
		{
			rpixels[i] = source.GetPixel(i/(4),i/4096);
		}
	
		result.SetPixels(rpixels,0);
		result.Apply();
		return result;
	}
	
	
	
	/// <summary>
	/// Rect values are normalized viewport coordinates; the sun light is switched off while the map
	/// camera renders.
	/// </summary>
	public void ShowMap(float xStart, float yStart, float width, float height, bool starting)
	{
		showMap = true;
		sun.light.enabled = false;
		mapCamera.camera.enabled = true;
		mapCamera.camera.rect = new Rect(xStart,yStart,width,height);
		
		if(starting)
		{
			startLoc = true;
		}
		else
		{
			startLoc = false;
			fullMap = true;
		}
	}

	/// <summary>
	/// Reverses ShowMap's light and camera changes; startLoc and fullMap keep their values.
	/// </summary>
	public void HideMap()
	{
		showMap = false;
		sun.light.enabled = true;
		mapCamera.camera.enabled = false;
	}
	
	public void MapControls()
	{
		// Delta comes from real time, so the map still moves and smooths when the game's time
		// scale is zero.
		float time = Time.realtimeSinceStartup;
		float deltaTime = time - _timeAtLastFrame;
		_timeAtLastFrame = time;
		
		Vector3 translation = Vector3.zero; 
		float vertical = 0, horizontal = 0;
		
		if(map3D)
		{
			// Releasing the right button resets the hold timer and, after a rotation, clears input
			// axes so leftover mouse motion is not applied.
			if(Input.GetMouseButtonUp(1))
			{
				rightClickCounter = 0;
				if(cameraRotate)
				{
					Input.ResetInputAxes();
					cameraRotate = false;
				}
			}
			if (Input.GetMouseButton (1))
			{
				rightClickCounter += 1f * deltaTime;
				
				// Only a hold longer than 0.25 seconds rotates, so a short right click leaves the
				// view unchanged.
				if (rightClickCounter > 0.25f)
				{
					cameraRotate = true;
					Screen.lockCursor = true;
					horizontal = Options.getInstance ().rotateSpeed * Input.GetAxis ("Mouse X");
					
					vertical =  Options.getInstance ().rotateSpeed * Input.GetAxis ("Mouse Y");
						
				} 
				
				
			}
			
			// The cursor is locked only while the right or middle button drives the camera.
			if (Screen.lockCursor && !Input.GetMouseButton (1) && !Input.GetMouseButton (2))
			{
					Screen.lockCursor = false;
			 }
			
			// Middle-drag pans along the map root's own right and forward axes, so panning follows
			// the current yaw.
			if (Input.GetMouseButton (2))
			{

				translation += transform.right * (Input.GetAxis ("Mouse X") * 5f * Options.getInstance ().scrollSpeed);
				translation += transform.forward * (Input.GetAxis ("Mouse Y") * 5f * Options.getInstance ().scrollSpeed);
				Screen.lockCursor = true;	
			}

			if (Options.getInstance ().GetCameraLeftKey ())
			{
				 translation += transform.right * -Options.getInstance ().scrollSpeed;
			}

			if (Options.getInstance ().GetCameraRightKey ())
			{
				translation += transform.right * Options.getInstance ().scrollSpeed;
			}

			if (Options.getInstance ().GetCameraBackwardKey ())
			{
				translation += transform.forward * -Options.getInstance ().scrollSpeed;
			}

			if (Options.getInstance ().GetCameraForwardKey ())
			{
				translation += transform.forward * Options.getInstance ().scrollSpeed;
			}

			// The target is recomputed from the current position each frame, so motion eases out
			// over about 0.35 s once input stops.
			newPosition = Vector3.SmoothDamp(newPosition, transform.position + translation, ref posVelocity, 0.35f, Mathf.Infinity, deltaTime);
			transform.Rotate(vertical,horizontal,0);
			// Roll is forced back to zero after each rotation so pitch and yaw do not tilt the
			// horizon.
			transform.eulerAngles = new Vector3(transform.eulerAngles.x,transform.eulerAngles.y, 0);
			transform.position = newPosition;

			// Euler x is reported in 0..360: angles in 40..90 are clamped to 40 and angles in
			// 90..345 to 345, allowing at most 40° down and 15° up.
			if(transform.eulerAngles.x > 40)
			{
				if(transform.eulerAngles.x < 90)
				{
					transform.eulerAngles = new Vector3(40,transform.eulerAngles.y,0);
				}
			}
			
			if(transform.eulerAngles.x < 345)
			{
				if(transform.eulerAngles.x > 90)
				{
					transform.eulerAngles = new Vector3(345,transform.eulerAngles.y,0);
				}
			}

			// Half the map width is 256*0.05*0.5 = 6.4, so x stays in 993.6..1006.4 and z in
			// -6.4..6.4; newPosition is clamped too so SmoothDamp does not pull back past the
			// edge.
			if(transform.position.x < 1000 - 256*0.05f*0.5f)
			{
				transform.position = new Vector3(1000 - 256*0.05f*0.5f,transform.position.y,transform.position.z);
				newPosition = new Vector3(1000 - 256*0.05f*0.5f,newPosition.y,newPosition.z);
			}
			else if(transform.position.x > 1000 + 256*0.05f*0.5f)
			{
				transform.position = new Vector3(1000 + 256*0.05f*0.5f,transform.position.y,transform.position.z);
				newPosition = new Vector3(1000 + 256*0.05f*0.5f,newPosition.y,newPosition.z);
			}
			
			if(transform.position.z < -256*0.05f*0.5f)
			{
				transform.position = new Vector3(transform.position.x,transform.position.y,-256*0.05f*0.5f);
				newPosition = new Vector3 (newPosition.x,newPosition.y,-256*0.05f*0.5f);
			}
			else if(transform.position.z > 256*0.05f*0.5f)
			{
				transform.position = new Vector3(transform.position.x,transform.position.y,256*0.05f*0.5f);
				newPosition = new Vector3 (newPosition.x,newPosition.y,256*0.05f*0.5f);
			}
			
			Vector3 zoom = Vector3.zero;
			
			// Zooming dollies the camera along its own forward axis, only while its local height
			// is below 12 to zoom out or above 3 to zoom in.
			if(Input.GetAxis("Mouse ScrollWheel") < 0f)
			{
				if(mapCamera.localPosition.y < 12)
				{
					zoom = Vector3.forward * -Options.getInstance().zoomSpeed;
				}
			}
			
			if(Input.GetAxis("Mouse ScrollWheel") > 0f) // forward
			{
				if(mapCamera.localPosition.y > 3)
				{
					zoom = Vector3.forward * Options.getInstance().zoomSpeed;
				}
			}
			
			mapCamera.transform.Translate(zoom*deltaTime);
		}
		else
		{
			if(Input.GetAxis("Mouse ScrollWheel") < 0f)
			{
				// In 2D the zoom changes orthographic size by zoomSpeed*0.7 per second of scroll,
				// kept within 2..10.
				mapCamera.camera.orthographicSize += Options.getInstance().zoomSpeed*0.7f*deltaTime;
			}
			
			if(Input.GetAxis("Mouse ScrollWheel") > 0f) // forward
			{
				mapCamera.camera.orthographicSize -= Options.getInstance().zoomSpeed*0.7f*deltaTime;
			}

			if(mapCamera.camera.orthographicSize > 10)
			{
				mapCamera.camera.orthographicSize = 10;
			}

			if(mapCamera.camera.orthographicSize < 2)
			{
				mapCamera.camera.orthographicSize = 2;
			}

			if (Input.GetMouseButton (2))
			{

				// The top-down view pans along world axes, since the map root is not rotated in
				// this mode.
				translation += Vector3.right * (Input.GetAxis ("Mouse X") * 5f * Options.getInstance ().scrollSpeed);
				translation += Vector3.forward * (Input.GetAxis ("Mouse Y") * 5f * Options.getInstance ().scrollSpeed);
				Screen.lockCursor = true;	
			}

			if (Options.getInstance ().GetCameraLeftKey ())
			{
				 translation += Vector3.right * -Options.getInstance ().scrollSpeed;
			}

			if (Options.getInstance ().GetCameraRightKey ())
			{
				translation += Vector3.right * Options.getInstance ().scrollSpeed;
			}

			if (Options.getInstance ().GetCameraBackwardKey ())
			{
				translation += Vector3.forward * -Options.getInstance ().scrollSpeed;
			}

			if (Options.getInstance ().GetCameraForwardKey ())
			{
				translation += Vector3.forward * Options.getInstance ().scrollSpeed;
			}

			if (Screen.lockCursor && !Input.GetMouseButton (1) && !Input.GetMouseButton (2))
			{
					Screen.lockCursor = false;
			}

			newPosition = Vector3.SmoothDamp(newPosition, transform.position + translation, ref posVelocity, 0.35f, Mathf.Infinity, deltaTime);
			transform.position = newPosition;

			if(transform.position.x < 1000 - 256*0.05f*0.5f)
			{
				transform.position = new Vector3(1000 - 256*0.05f*0.5f,transform.position.y,transform.position.z);
				newPosition = new Vector3(1000 - 256*0.05f*0.5f,newPosition.y,newPosition.z);
			}
			else if(transform.position.x > 1000 + 256*0.05f*0.5f)
			{
				transform.position = new Vector3(1000 + 256*0.05f*0.5f,transform.position.y,transform.position.z);
				newPosition = new Vector3(1000 + 256*0.05f*0.5f,newPosition.y,newPosition.z);
			}
			
			if(transform.position.z < -256*0.05f*0.5f)
			{
				transform.position = new Vector3(transform.position.x,transform.position.y,-256*0.05f*0.5f);
				newPosition = new Vector3 (newPosition.x,newPosition.y,-256*0.05f*0.5f);
			}
			else if(transform.position.z > 256*0.05f*0.5f)
			{
				transform.position = new Vector3(transform.position.x,transform.position.y,256*0.05f*0.5f);
				newPosition = new Vector3 (newPosition.x,newPosition.y,256*0.05f*0.5f);
			}

		}
		
		if(startLoc)
		{
			StartLocation();
		}
	}

	public void StartLocation()
	{
		// A left click outside the GUI stores the cell under the cursor, or null, as the GUI's
		// selected block.
		if(Input.GetMouseButtonDown(0) && !GUIManager.getInstance().mouseInGUI)
		{
			GUIManager.getInstance().selectedBlock = PickSelect();
		}
		RaycastHit hit;
		if(Physics.Raycast(mapCamera.camera.ScreenPointToRay (Input.mousePosition),out hit))
		{
			if(hit.transform.tag == "PickPlane")
			{
				// The march starts just below the pick plane hit and steps along the view ray in
				// 0.005 units, a tenth of a cell, until it enters a land cell.
				Vector3 v = hit.point - mapCamera.transform.position;
				
				v = v.normalized;
				
				Vector3 pos = hit.point;
				pos.y -= 0.001f;
	
				int xx = 0;
				int yy = 0;
				int zz = 0;

				while(true)
				{
					// World to cell: x 1000 gives (1000 - 993.6)/0.05 = 128; x and z are clamped
					// to 0..255 here so the selector stays on the map.
					xx = (int)Mathf.Floor((pos.x - (1000 - 256*0.05f*0.5f))/0.05f);
					yy = (int)Mathf.Floor(pos.y/0.05f);
					zz = (int)Mathf.Floor((pos.z + (256*0.05f*0.5f))/0.05f);
					if(xx <= 0)
					{
						xx = 0;
					}
					if(xx >= 256)
					{
						xx = 255;
					}
	
					if(zz <= 0)
					{
						zz = 0;
					}
					if(zz >= 256)
					{
						zz = 255;
					}
					if(mapArray[xx,yy,zz].land == true)
					{
						// Climbs to the first empty layer above the column: land up to layer 14
						// leaves yy at 15, and a column that is land to the top leaves it at 31.
						for( ; yy < 31; yy++)
						{
							if(mapArray[xx,yy+1,zz].land == false)
							{
								yy++;
								break;
							}
						}
						break;
					}
					pos += v*0.005f;
				}
	
				// Centers the selector on the cell in x and z and puts it half a cell below layer
				// yy's base, over the column's top.
				selector.transform.position = new Vector3(1000 - 256*0.05f*0.5f + xx*0.05f + 0.025f,-0.5f*0.05f + yy*0.05f,- 256*0.05f*0.5f + zz*0.05f + 0.025f);
			}
		}
	}

	/// <summary>
	/// Runs the same ray march as StartLocation but returns null when the ray misses, hits
	/// something other than the pick plane, or reaches cell x or z outside 1..255.
	/// </summary>
	public MapData PickSelect()
	{
		RaycastHit hit;
		if(Physics.Raycast(mapCamera.camera.ScreenPointToRay (Input.mousePosition),out hit))
		{
			if(hit.transform.tag == "PickPlane")
			{
				Vector3 v = hit.point - mapCamera.transform.position;
				
				v = v.normalized;
				
				Vector3 pos = hit.point;
				pos.y -= 0.001f;

				int xx = 0;
				int yy = 0;
				int zz = 0;

				while(true)
				{
					xx = (int)Mathf.Floor((pos.x - (1000f - 256f*0.05f*0.5f))/0.05f);
					yy = (int)Mathf.Floor(pos.y/0.05f);
					zz = (int)Mathf.Floor((pos.z + (256f*0.05f*0.5f))/0.05f);

					if(xx <= 0)
					{
						return null;
					}
					if(xx >= 256)
					{
						return null;
					}

					if(zz <= 0)
					{
						return null;
					}
					if(zz >= 256)
					{
						return null;
					}
					if(mapArray[xx,yy,zz].land == true)
					{
						for( ; yy < 31; yy++)
						{
							if(mapArray[xx,yy+1,zz].land == false)
							{
								yy++;
								break;
							}
						}
						break;
					}
					pos += v*0.005f;
				}
				Debug.Log(xx + "   " + yy + "   " + zz);
				Debug.Log(mapArray[xx,yy-1,zz].trees);
				// yy ends one layer above the column top, so yy-1 is the topmost land cell: yy 15
				// returns [xx, 14, zz].
				return mapArray[xx,yy-1,zz];
			}
		} 
		return null;
	}
}
