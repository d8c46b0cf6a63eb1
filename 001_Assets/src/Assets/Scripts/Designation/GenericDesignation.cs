using UnityEngine;
using Timber_and_Stone;
public class GenericDesignation : ADesignation {
	public eDesignType designType;
	public int tile;

	public Material matBuild;
	public Material matMine;
	public Material matFarm;
	public Material matStock;
	public Material matShop;
	public Material matRoad;
	public Material matHall;

	
	/// <summary>
	/// Runs once before the first frame, so designType must be set by then; any type other than
	/// BUILD, MINE, ROAD or CHOP keeps its existing material.
	/// </summary>
	void Start()
    {
        // make it the right color
        if (designType == eDesignType.BUILD)
            renderer.material = matBuild;
        else if (designType == eDesignType.MINE)
            renderer.material = matMine;
        else if (designType == eDesignType.ROAD)
            renderer.material = matRoad;
        else if (designType == eDesignType.CHOP) // or the designation is designated as a chopping site...
        {
            // give it a new material
            renderer.material = matShop;

            // and change the collider size to be that of a tree
            transform.GetComponent<BoxCollider>().size = new Vector3(0.2f,10f,0.2f);
        }

       
	}
}
