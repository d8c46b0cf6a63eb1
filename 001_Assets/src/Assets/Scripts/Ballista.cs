/*
 * Drives a placed ballista. An operator loads it by replaying the load animation until it is
 * nearly done, which spends one unit of resource 104 and mounts a bolt on the barrel; Update then
 * fires whenever the trigger zone reports something inside. Firing detaches the bolt and flags it
 * as shot, so the Arrow script flies it. While the ballista is selected, GUIwindow draws a
 * settings panel whose sliders aim the barrel, with a target-zone toggle and a dismantle button
 * that asks for confirmation.
 */
using System;
using System.Linq;
using Timber_and_Stone;
using Timber_and_Stone.Tasks;
using UnityEngine;

public class Ballista : MonoBehaviour
{
	public Transform ammoObj;
	public bool loaded=false;
	public bool loading=false;
	public bool autoReload=false;
	public bool autoFire=false;
	public bool showTargetZone=false;
    public bool hasOperator = false;
    public bool selected = false;
	
	public AudioClip loadSFX;
	public AudioClip fireSFX;

	public Transform barrel;
	public Transform newBolt;
	
	public Transform trigger;
	public Transform highlight;
	public Material targetMaterial;
	public Material highlightMaterial;


	private float hSliderValue=0;
	private float vSliderValue=0;

	private bool confirmRemove=false;

    /// <summary>
    /// Built in Awake around this ballista; Fire reads its unit to animate the operator.
    /// </summary>
    public AWorkTask workTask { get; private set; }

    private void Awake()
    {
        workTask = new WorkOperateBallista(null, this);
    }

	void Start()
	{
		
	}
	
	void Update()
	{
		// Both flags are forced on every frame, so any value set elsewhere is overwritten and
		// firing stays automatic whenever loaded.
		autoFire=true;
		autoReload=true;
		
		//Fire automatically at enemies
		if(loaded && autoFire)
		{
			// Only reached while loaded, and Fire clears loaded, so each load gives at most one
			// shot.
			CheckForEnemies();
		}
		
		//When selected, show or hide target zone
		if(selected && showTargetZone)
		{
			trigger.renderer.enabled=true;
		}
		else
		{
			trigger.renderer.enabled=false;
		}
	}
		
	//Place a bolt on the barrel of an already loaded ballista
    public void LoadLoaded()
    {
        animation.CrossFade("loading", 0.01f);

        // The bolt sits 0.39 above the base and 0.066 along the barrel's negative right axis,
        // parented so it follows aiming. Unlike LoadBolt, this neither sets loaded, spends ammo
        // nor assigns the bolt's weapon.
        newBolt = Instantiate(ammoObj, transform.position + new Vector3(0f, 0.39f, 0f) + 0.066f * -barrel.transform.right, Quaternion.identity) as Transform;
        newBolt.parent = barrel.transform;
        newBolt.transform.eulerAngles = barrel.transform.eulerAngles;
        newBolt.Rotate(0, -90, 0);
    }
	
	//Animate the load of the ballista
	public void PlayLoadAnimation()
	{
        // The isPlaying check keeps repeated calls from restarting the clip or swapping it
        // mid-sound.
        if (!audio.isPlaying)
		{
			audio.clip=loadSFX;
			audio.Play();
		}

        animation.CrossFade("loading", 0.01f);
        // At speed 0.4, loading takes two and a half times the clip's length.
        animation["loading"].speed = 0.4f;
	}
	
	//Load a new bolt
    public void LoadBolt(bool loadingGame = false)
    {
        // Only the game-load path replays the animation here, and without the 0.4 slowdown.
        if (loadingGame)
        {
            animation.CrossFade("loading", 0.01f);
        }

        loaded = true;
        loading = false;

        newBolt = Instantiate(ammoObj, transform.position + new Vector3(0f, 0.39f, 0f) + 0.066f * -barrel.transform.right, Quaternion.identity) as Transform;
        newBolt.parent = barrel.transform;
        // Weapon 104 makes Arrow damage the block it hits.
        newBolt.GetComponent<Arrow>().arrowWeapon = (Weapon)Resource.FromID(104);
        newBolt.transform.eulerAngles = barrel.transform.eulerAngles;
        newBolt.Rotate(0, -90, 0);
    }
	
	//Load new bolt
	public void Load()
	{
        if (!hasOperator)
        {
            return;
        }

		PlayLoadAnimation();
		
		// Load must be called repeatedly. A unit is consumed only once the animation is 95%
		// through and one is in stock; with no stock the animation keeps replaying and nothing
		// loads.
		if(animation["loading"].normalizedTime>=0.95 && AManager<ResourceManager>.getInstance().materials[104]>0)
		{
			AManager<ResourceManager>.getInstance().ReduceResource(104,1);
			LoadBolt(false);
		}
	}
	
	//Shoot
	public void Fire ()
	{
        if (!hasOperator)
        {
            return;
        }

        // The operator's model plays the shooting clip, then queues idle.
        workTask.unit.getModel().animation.CrossFade("hunt");
        workTask.unit.getModel().animation.CrossFadeQueued("idle");
		
		if(!audio.isPlaying)
		{
			audio.clip=fireSFX;
			audio.Play();
		}
		
		animation.CrossFade("fire",0.01f);

        if (newBolt != null)
        {
            // Unparenting stops the bolt following the barrel, so it flies from its current pose.
            newBolt.parent = null;
            newBolt.GetComponent<Arrow>().shot = true;
            newBolt.GetComponent<Arrow>().arrowWeapon = (Weapon)AManager<ResourceManager>.getInstance().resources[104];
        }
        // Cleared even when no bolt exists, so the ballista needs reloading either way.
        loaded = false;
	}

	
	//Fires automatically to trigger if anything enters it
	public void CheckForEnemies()
	{
		if(trigger.GetComponent<TriggerZone>().triggered)
		{
			Fire();
		}
	}
	
	//Select ballista
	public void Select()
	{
		hSliderValue=barrel.localEulerAngles.x;
		// The barrel's rest roll is 270 (GUIwindow rebuilds from it), so subtracting it recovers
		// the tilt offset.
		vSliderValue=barrel.localEulerAngles.z-270;
		
		highlight.renderer.enabled=true;
		highlight.renderer.material=highlightMaterial;
		trigger.renderer.material=targetMaterial;

		selected=true;
	}
	
	//Deselec ballista
	public void Deselect()
	{
		highlight.renderer.enabled=false;
		selected=false;
	}

	/// <summary>
	/// Uses immediate-mode GUI calls, so it must run inside an OnGUI pass.
	/// </summary>
	public void GUIwindow()
	{
		GUIManager guiMan = AManager<GUIManager>.getInstance();

		GUI.skin = guiMan.skin;
		Vector3 pos=Camera.main.WorldToViewportPoint(transform.position);
		
		
		//Confirm remove
		Rect windowRect;
		
		if(confirmRemove)
		{
			// Viewport y counts from the bottom and GUI y from the top, hence the flip: at
			// viewport (0.5, 0.5) on 1920×1080 the confirm box sits at (810, 540).
			windowRect=new Rect(Screen.width*pos.x-150,Screen.height-(Screen.height*pos.y),320,96);
			guiMan.DrawWindow(windowRect,"Deconstruct "+transform.GetComponent<BuildStructure>().structureName+"?",false);
			guiMan.DrawTextCenteredBlack(new Rect(windowRect.xMin+6,windowRect.yMin+30,windowRect.width-12,24),"Are you sure?");
			
			if (guiMan.DrawButton(new Rect(windowRect.xMin+30, windowRect.yMax-34, 115,28), "Confirm"))
			{
				confirmRemove=false;
				transform.GetComponent<BuildStructure>().DeConstruct(false, true, false);
			}
			
			if (guiMan.DrawButton(new Rect(windowRect.xMin+175,windowRect.yMax-36, 115,28), "Cancel"))
			{
				confirmRemove=false;
			}
			
		}
		else
		{
			windowRect = new Rect(Screen.width*pos.x-156,Screen.height-(Screen.height*pos.y)+20,352,190);

            if (windowRect.Contains(Event.current.mousePosition))
                guiMan.mouseInGUI = true;

			guiMan.DrawWindow(windowRect,"Ballista Settings",false);
			
			//Turn
			guiMan.DrawTextCenteredBlack(new Rect(windowRect.xMin+12,windowRect.yMin+32,windowRect.width-24,24)," Horizontal Direction:");
			// Left value 60 and right value -60 are reversed, so dragging right lowers the angle.
			hSliderValue=GUI.HorizontalSlider(new Rect(windowRect.xMin+48,windowRect.yMin+54,windowRect.width-96,24),hSliderValue,60,-60);
			
			//Tilt
			guiMan.DrawTextCenteredBlack(new Rect(windowRect.xMin+12,windowRect.yMin+76,windowRect.width-24,24)," Vertical Tilt:");
			vSliderValue=GUI.HorizontalSlider(new Rect(windowRect.xMin+48,windowRect.yMin+100,windowRect.width-96,24),vSliderValue,50,-50);

			// The rotation is rebuilt from the rest pose on every draw rather than added to, so
			// turns don't accumulate across frames.
			barrel.transform.localRotation=Quaternion.Euler(new Vector3(0,0,270));
			barrel.transform.Rotate(0,hSliderValue,vSliderValue);
			
			// Writes straight into showTargetZone, which Update reads to show or hide the trigger
			// zone.
			guiMan.DrawCheckBox(new Rect(windowRect.x+68,windowRect.y+126,300,24),"Display target zone.",ref showTargetZone);

			//Deconstruct button
			if (guiMan.DrawButton(new Rect(windowRect.xMin+40, windowRect.yMax-36, windowRect.width-80,28), "Dismantle Ballista"))
			{
				// Only sets the flag; the next draw shows the confirm window in place of the
				// settings.
				confirmRemove=true;
			}
		}
	}
}
