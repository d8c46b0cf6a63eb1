/*
 * Holds the scene's shared assets as inspector-assigned fields: unit models and portraits, skill
 * icons, sound sets, prop prefabs and tool models. It also builds a texture atlas on demand.
 * GetTexture loads a 16×16 tile image from disk the first time a name is asked for, copies it into
 * the next free cell of the tile set's main texture and caches the resulting UV rectangle by name;
 * later calls hit the cache. GetSkillIconFromProfession maps a profession's display name to one of
 * the icon fields.
 */
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone;
using Timber_and_Stone.Utility;
using UnityEngine;

public class AssetManager : AManager<AssetManager>
{
    /// <summary>
    /// Index of the last atlas cell filled. It starts at 0 and is increased before each write, so
    /// GetTexture never writes cell 0, and the fallback UV points there.
    /// </summary>
    int nextTex;
    /// <summary>
    /// Its main texture is the atlas that GetTexture writes into, so the edits change that shared
    /// texture for every user of this material.
    /// </summary>
    public Material tileSet;
    public Shader cutoutShader;
    public Material designationMat;

    // Human
    public Transform humanAdventurerModel_M;
    public Transform humanAdventurerModel_F;
    public Transform humanArcherModel_M;
    public Transform humanArcherModel_F;
    public Transform humanBlacksmithModel_M;
    public Transform humanBlacksmithModel_F;
    public Transform humanBuilderModel_M;
    public Transform humanBuilderModel_F;
    public Transform humanCarpenterModel_M;
    public Transform humanCarpenterModel_F;
    public Transform humanEngineerModel_M;
    public Transform humanEngineerModel_F;
    public Transform humanFarmerModel_M;
    public Transform humanFarmerModel_F;
    public Transform humanForagerModel_M;
    public Transform humanForagerModel_F;
    public Transform humanFishermanModel_M;
    public Transform humanFishermanModel_F;
    public Transform humanHerderModel_M;
    public Transform humanHerderModel_F;
    public Transform humanInfantryModel_M;
    public Transform humanInfantryModel_F;
    public Transform humanMinerModel_M;
    public Transform humanMinerModel_F;
    public Transform humanStoneMasonModel_M;
    public Transform humanStoneMasonModel_F;
    public Transform humanTailorModel_M;
    public Transform humanTailorModel_F;
    public Transform humanTraderModel_M;
    public Transform humanTraderModel_F;
    public Transform humanWoodChopperModel_M;
    public Transform humanWoodChopperModel_F;
    public Transform humanMerchantModel;

    // Images
    public Texture2D imageAdventurer_M;
    public Texture2D imageAdventurer_F;
    public Texture2D imageArcher_M;
    public Texture2D imageArcher_F;
    public Texture2D imageBlacksmith_M;
    public Texture2D imageBlacksmith_F;
    public Texture2D imageBuilder_M;
    public Texture2D imageBuilder_F;
    public Texture2D imageCarpenter_M;
    public Texture2D imageCarpenter_F;
    public Texture2D imageEngineer_M;
    public Texture2D imageEngineer_F;
    public Texture2D imageFarmer_M;
    public Texture2D imageFarmer_F;
    public Texture2D imageForager_M;
    public Texture2D imageForager_F;
    public Texture2D imageFisherman_M;
    public Texture2D imageFisherman_F;
    public Texture2D imageHerder_M;
    public Texture2D imageHerder_F;
    public Texture2D imageInfantry_M;
    public Texture2D imageInfantry_F;
    public Texture2D imageMiner_M;
    public Texture2D imageMiner_F;
    public Texture2D imageStoneMason_M;
    public Texture2D imageStoneMason_F;
    public Texture2D imageTailor_M;
    public Texture2D imageTailor_F;
    public Texture2D imageTrader_M;
    public Texture2D imageTrader_F;
    public Texture2D imageWoodChopper_M;
    public Texture2D imageWoodChopper_F;

    // Skill Icons
    public Texture2D imageSkillArchery;
    public Texture2D imageSkillEngineering;
    public Texture2D imageSkillFarming;
    public Texture2D imageSkillFishing;
    public Texture2D imageSkillForaging;
    public Texture2D imageSkillHealing;
    public Texture2D imageSkillHunting;
    public Texture2D imageSkillHusbandry;
    public Texture2D imageSkillMasonry;
    public Texture2D imageSkillMining;
    public Texture2D imageSkillPolearms;
    public Texture2D imageSkillRiding;
    public Texture2D imageSkillShields;
    public Texture2D imageSkillSiege;
    public Texture2D imageSkillSmithing;
    public Texture2D imageSkillSwords;
    public Texture2D imageSkillTailoring;
    public Texture2D imageSkillWoodChopping;
    public Texture2D imageSkillWoodworking;
    public Texture2D imageProfBuilder;
    public Texture2D imageProfTrader;

    // Sounds
    public AudioClip[] treeChoppingSFX;
    public AudioClip[] stumpRemoveSFX;
    public AudioClip[] bushRemoveSFX;
    public AudioClip[] miningSFX;
    public AudioClip[] farmingSFX;
    public AudioClip[] archerySFX;
    public AudioClip[] meleeSFX;
    public AudioClip[] fishingSFX;
    public AudioClip[] hammeringSFX;

    public Transform sleepParticles;
    public Transform miningParticles;

    public Transform humanArrow;
    public Transform goblinArrow;
    public Transform fireArrow;

    public Transform tree;
    public Transform shrub;
    public Transform fence;
    public Transform fullWheat;
    public Transform halfWheat;
    public Transform fullCorn;
    public Transform halfCorn;
    public Transform fullPumpkin;
    public Transform halfPumpkin;
    public Transform fullPotato;
    public Transform halfPotato;
    public Transform fullTurnip;
    public Transform halfTurnip;
    public Transform fullCarrot;
    public Transform halfCarrot;
    public Transform fullFlax;
    public Transform halfFlax;
    public Transform halfCotton;
    public Transform fullCotton;
    public Transform minetracks;
    public Transform scaffolding;
    public Transform fireObj;
    public Transform treeFireObj;

    // Player Models
    public GameObject[] modelKnife;
    public GameObject[] modelShears;
    public GameObject[] modelTongs;
    public GameObject[] modelHammer;
    public GameObject[] modelPick;
    public GameObject[] modelHoe;
    public GameObject[] modelAxe;
    public GameObject[] modelFishRod;
    public GameObject[] modelSaw;
    public GameObject[] modelTorch;
    public GameObject[] modelCrook;
    public GameObject[] modelSword;
    public GameObject[] modelBow;
    public GameObject[] modelPolearm;
    public GameObject[] modelCrossbow;
    public GameObject[] modelShield;

    // Grass
    public Transform grass1;
    public Transform grass2;
    public Transform grass3;
    public Transform grass4;
    public Transform grass5;

    /// <summary>
    /// Maps a tile name to its atlas UV rectangle. A name is only added after a successful load, so
    /// missing tiles are retried on every lookup.
    /// </summary>
    private Dictionary<string, Rectangle> textureMap = new Dictionary<string, Rectangle>();

    // Icons
    public Texture2D[] resourceIcons;

    public Shader terrainShader;



    void Start()
    {
    }



    /// <summary>
    /// Convenience overload that drops the found flag; a missing tile still yields the cell-0
    /// rectangle.
    /// </summary>
    public Rectangle GetTexture(string location)
    {
        Rectangle uv;
        GetTexture(location, out uv);
        return uv;
    }

    public bool GetTexture(string location, out Rectangle uv)
    {
        // A cached name returns without touching the disk or the atlas.
        if (textureMap.TryGetValue(location, out uv))
        {
            return true;
        }

        Texture2D tex = (Texture2D)tileSet.mainTexture;
        // A relative path, so it resolves against the process working directory.
        string path = "tiles/" + location;

        // Because nextTex is increased after this check, it stops at 4095, the last cell of a
        // 64×64 grid; after that, every new name takes the not-found branch.
        if (nextTex < 4095 && System.IO.File.Exists(path))
        {
            nextTex++;
            // LoadImage resizes this texture to the file's dimensions; only its lower-left 16×16
            // pixels are copied.
            Texture2D ldTex = new Texture2D(16, 16, TextureFormat.ARGB32, false);
            ldTex.LoadImage(System.IO.File.ReadAllBytes(path));

            // The low six bits pick the column and the next six pick the row: nextTex 70 gives x =
            // 6 and y = 1, so the tile lands at pixel (96, 16).
            int x = nextTex & 0x3F;
            int y = (nextTex >> 6) & 0x3F;

            tex.SetPixels(x * 16, y * 16, 16, 16, ldTex.GetPixels(0, 0, 16, 16));
            // Apply uploads the edited pixels; it runs once for each newly loaded tile.
            tex.Apply();
            // UVs are normalised by the atlas size: on a 1024-pixel-wide atlas, column 6 starts at
            // u = 96/1024 ≈ 0.094 and spans 16/1024 = 0.015625.
            uv = new Rectangle(x * 16.0f / tex.width, y * 16.0f / tex.height, 16.0f / tex.width, 16.0f / tex.height);
            textureMap.Add(location, uv);
            return true;
        }

        uv = new Rectangle(0, 0, 16.0f / tex.width, 16.0f / tex.height);
        // Failures are not cached, so this line is logged again on every lookup of the same
        // missing name.
        GUIManager.getInstance().AddTextLine("[Dev] Texture not found: " + location);
        return false;
    }

    // Get skill icon from profession
    public Texture2D GetSkillIconFromProfession(string profession)
    {
        // Matches display names exactly and case-sensitively, including the spaces in "Stone
        // Mason" and "Wood Chopper". Builder and Trader get profession icons rather than skill
        // icons, and any other string returns null, which callers must handle.
        switch (profession)
        {
            case "Adventurer":
                return imageSkillSwords;
            case "Archer":
                return imageSkillArchery;
            case "Blacksmith":
                return imageSkillSmithing;
            case "Builder":
                return imageProfBuilder;
            case "Carpenter":
                return imageSkillWoodworking;
            case "Engineer":
                return imageSkillEngineering;
            case "Farmer":
                return imageSkillFarming;
            case "Fisherman":
                return imageSkillFishing;
            case "Forager":
                return imageSkillForaging;
            case "Herder":
                return imageSkillHusbandry;
            case "Infantry":
                return imageSkillShields;
            case "Miner":
                return imageSkillMining;
            case "Stone Mason":
                return imageSkillMasonry;
            case "Tailor":
                return imageSkillTailoring;
            case "Trader":
                return imageProfTrader;
            case "Wood Chopper":
                return imageSkillWoodChopping;
            default:
                return null;
        }
    }
}
