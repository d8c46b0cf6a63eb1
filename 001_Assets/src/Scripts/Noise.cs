/*
 * Generates the 512 by 512 maps for a new world. CreateNoise builds seeded CoherentNoise
 * generators for height, ridged mountains, rivers, trees, wheat, dirt and stone. CreateNoiseMaps
 * samples each one per pixel into the Texture2D fields, folding mountains, rivers and a coastal
 * mask into the height. Start must create the textures before NewMap runs.
 */
using UnityEngine;
using CoherentNoise;
using CoherentNoise.Generation.Fractal;


public class Noise : MonoBehaviour {
	
	public Texture2D[] coastal;
	public int randCoast = 0;
	
	public Generator noiseGenerator, riverNoise, riverNoise2, treeNoise, dirtNoise, wheatNoise, stoneNoise, mountains;
	public Texture2D texture, rivers, riverSand, treeMap, dirtMap, stoneMap, wheatMap, mountainMap;
	public AnimationCurve riverCurve, riverSandCurve;

	// Use this for initialization
	void Start () {
		texture = new Texture2D(512,512);
		rivers = new Texture2D(512,512);
		riverSand = new Texture2D(512,512);
		treeMap = new Texture2D(512,512);
		dirtMap = new Texture2D(512,512);
		wheatMap = new Texture2D(512,512);
		stoneMap = new Texture2D(512,512);
		mountainMap = new Texture2D(512,512);
		int seedGen = Random.Range(0,1000);
	}
	
	/// <summary>
	/// randCoast is picked after the maps are drawn, so this call uses the coastal texture chosen
	/// by the previous call, or index 0 on the first call.
	/// </summary>
	public void NewMap(float mountainAdj, float treeAdj, bool river, bool coast) {
		CreateNoise(mountainAdj);
		CreateNoiseMaps(mountainAdj, river, coast);
		randCoast = Random.Range(0,coastal.Length);
	}
	
	public void Free() {
		// DestroyImmediate removes this component at once rather than at the end of the frame.
		DestroyImmediate(this, true);
	}
	
	public void CreateNoise(float mountainAdj) {
		// The seed is the product of a value from 50 to 249 and one from 99 to 698, for example
		// 100*200 = 20000. Dividing it by 2, 4, 8 and 9 gives each layer a different seed, while
		// stoneNoise reuses the base seed.
		int seedGen = Random.Range(50,250)*Random.Range(99,699);
		Generator noiseGenerator1, noiseGenerator2;
		noiseGenerator1 = new PinkNoise(seedGen) { 
			Frequency = .002f, 
            OctaveCount = 12, 
			Persistence = .53f 
		};
		mountains = new RidgeNoise(seedGen*Random.Range(99,699)) {
			Frequency = .0025f,
			Offset = .8f,
			Exponent = 1,
			Gain = 3
		};
		noiseGenerator = noiseGenerator1.ScaleShift(.5f, .2f); 
		mountains = mountains.Bias(-.8f).ScaleShift(.8f, .5f); 
		noiseGenerator = noiseGenerator.Gain(-.7f).ScaleShift(.5f, .5f); 
		noiseGenerator = noiseGenerator.Bias(-.9f).ScaleShift(.5f, .4f); 
		noiseGenerator2 = new RidgeNoise(seedGen/2) { 
			Frequency = .001f,
			Offset = .5f,
			Exponent = 2,
			Gain = 1
		};
		treeNoise = new PinkNoise(seedGen/4) { 
			Frequency = .01f, 
            OctaveCount = 7, 
			Persistence = .53f 
		};
		treeNoise = treeNoise.ScaleShift(.5f, .5f);
		wheatNoise = new PinkNoise(seedGen/8) { 
			Frequency = .04f, 
            OctaveCount = 4, 
			Persistence = .5f 
		};
		dirtNoise = new PinkNoise(seedGen/9) { 
			Frequency = .1f, 
            OctaveCount = 4, 
			Persistence = .5f 
		};
		// A higher mountainAdj lowers the frequency, from .05 at 0 to .02 at 1, so stone patches
		// grow larger.
		stoneNoise = new PinkNoise(seedGen) { 
			Frequency = .05f-mountainAdj*.03f, 
            OctaveCount = 10, 
			Persistence = .5f 
		};
		// Both river curves shape the same ridge generator, so the sand band follows the river
		// courses.
		riverNoise = noiseGenerator2.Curve(riverCurve);
		riverNoise2 = noiseGenerator2.Curve(riverSandCurve);
	}
	
	public void CreateNoiseMaps(float mountainAdj, bool river, bool coast) {
		Debug.Log(mountainAdj);
		for (int i=0; i<texture.width; i++) {
			for (int j=0; j<texture.height; j++) {
				float x = i;
				float y = j;
				float value = noiseGenerator.GetValue(x,y,0);
				float value2 = riverNoise.GetValue(x,y,0);
				float value4 = riverNoise2.GetValue(x,y,0);
				float value3 = treeNoise.GetValue(x,y,0);
				float dirt = dirtNoise.GetValue(x,y,0);
				float stone = stoneNoise.GetValue(x,y,0);
				float mountain = mountains.GetValue(x,y,0);
				float coastal = this.coastal[randCoast].GetPixel(i,j).grayscale;
				float wheat = wheatNoise.GetValue(x,y,0);
				value += mountain*.8f*mountainAdj;
				if (river)
					value-=value2*2;
				if (coast)
					value-=coastal;
				// With mountainAdj at .5 the thresholds are .65 and .45. A lower mountainAdj
				// raises both, so less ground becomes stone.
				float stoneThreshold=.4f+(1-mountainAdj)*.5f;
				float mountainThreshold=.2f+(1-mountainAdj)*.5f;
				if (stone>stoneThreshold) {
					//mountain minimum height
					value+=.015f*((stone-stoneThreshold)*10);
					stoneMap.SetPixel(i,j,Color.white);
				} else {
					//mountainside
					if (mountainAdj>.6&&stone>mountainThreshold) {
						stoneMap.SetPixel(i,j,Color.white);
					} else {
						stoneMap.SetPixel(i,j,Color.black);
					}
				}
				if (wheat>.75f) {
					wheatMap.SetPixel(i,j,Color.white);
				} else {
					wheatMap.SetPixel(i,j,Color.black);
				}
				if (dirt>.75f) {
					dirtMap.SetPixel(i,j,Color.white);
				} else {
					dirtMap.SetPixel(i,j,Color.black);
				}
				texture.SetPixel(i,j, new Color(value,value,value,1));
				mountainMap.SetPixel(i,j, new Color(mountain,mountain,mountain,1));
				rivers.SetPixel(i,j, new Color(value2,value2,value2,1));
				if (river) {
					riverSand.SetPixel(i,j, new Color(value4,value4,value4,1));
				} else {
					riverSand.SetPixel(i,j, Color.black);
				}
				if (coast) {
					// With a coast, the coastal grayscale is added on top of the river sand value.
					riverSand.SetPixel(i,j, riverSand.GetPixel(i,j)+new Color(coastal,coastal,coastal,1));
				}
				treeMap.SetPixel(i,j, new Color(value3,value3,value3,1));
			}
		}
		// Apply uploads the SetPixel changes; without it the GPU copies of the textures keep their
		// old data.
		texture.Apply();
		mountainMap.Apply();
		rivers.Apply();
		riverSand.Apply();
		treeMap.Apply();
		dirtMap.Apply();
		stoneMap.Apply();
		wheatMap.Apply();
	}
}
