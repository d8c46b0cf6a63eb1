/*
 * Stores keyboard bindings and player preferences, saves them to saves/config.sav one value per
 * line, and applies graphics choices to cameras and lights. Start sets draw-distance bounds and
 * forces slot 19 to Escape, then loads the file if it exists or writes a new one. LoadConfig reads
 * values in exactly the order SaveConfig writes them, then calls ChangeShadows, ChangeLighting and
 * ChangeAmbientOcclusion so the loaded toggles take effect. Each Get...Key method tests one shared
 * slot of keys and modifiers. Update refreshes keyMapping every frame so that no binding fires
 * while the GUI is remapping a key.
 */
using System;
using System.IO;

using UnityEngine;

using Timber_and_Stone;

//Stores bindings for keyboard and options
public class Options : AManager<Options>
{
	//key, modifier and action bindings for keyboard and modifiers
    public KeyCode[] keys;
    /// <summary>
    /// Parallel to keys: modifiers[i] is the modifier for keys[i], and KeyCode.None means no
    /// modifier is required. SaveConfig and LoadConfig index it with keys.Length, so it must be at
    /// least as long as keys.
    /// </summary>
    public KeyCode[] modifiers;
    public string[] actions;
	/// <summary>
	/// Recomputed in Update from GUIManager. While it is true, every Get...Key method returns
	/// false.
	/// </summary>
	public bool keyMapping;
	
	//grid enable/disable
	public bool showGrid;
	
	//Camera Options
	public float scrollSpeed;
    public float zoomSpeed;
    public float rotateSpeed;
	
	//audio
	public float musicVolume;
	public float soundfxVolume;
	
	//random stuff
	public float drawDistance;
	public Material textures;
	public Material terrain_textures;
	public Transform cameraMain;
	public Transform cameraFP;
	public Transform cameraFC;
	
	//user preference toggles
	public bool[] toggleOptions;
	
	/// <summary>
	/// Width is stored in x and height in z. SaveConfig writes them in that order, and LoadConfig
	/// passes them to Screen.SetResolution.
	/// </summary>
	public Vector2i resolution;
	public bool fullScreen;
	
	public Shader shader_VertexLighting;
	public Shader shader_PixelLighting;
	
	public Texture2D gridTexture;
	
	/// <summary>
	/// These are not serialized fields. Start sets them to 20 and 60, and LoadConfig replaces them
	/// only when the file has trailing lines left for them.
	/// </summary>
	public float drawDistanceMin { get; set; }
	public float drawDistanceMax { get; set; }
	
	//initial shit
    void Start()
    {
		drawDistanceMin = 20.0f;
		drawDistanceMax = 60.0f;
		// Slot 19 is read by GetMenuKey. It is set before loading, so a freshly written config
		// stores Escape, while an existing file overwrites it with its stored key.
		keys[19] = KeyCode.Escape;
		// The path is relative to the working directory. SaveConfig's StreamWriter needs the saves
		// directory to exist already.
		if(File.Exists("saves/config.sav"))
			LoadConfig();
		else
			SaveConfig();
    }
	
	/// <summary>
	/// showGrid records the current state before the flip. When it is true, the outline texture is
	/// cleared to hide the grid; otherwise gridTexture is assigned. Then the flag is inverted.
	/// </summary>
	public void ToggleGrid()
	{
		if(showGrid)
			terrain_textures.SetTexture("_OutlineTex",null);
		else
			terrain_textures.SetTexture("_OutlineTex",gridTexture);
		
		showGrid = !showGrid;
	}
	
	/// <summary>
	/// toggleOptions[6] picks deferred lighting (true) or forward (false) for both the RTS and full
	/// cameras of ControlPlayer. LoadConfig clears this toggle before calling here, so after a load
	/// both cameras render Forward.
	/// </summary>
	public void ChangeLighting()
	{
		if(!toggleOptions[6])
		{
			AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().RTScamera.camera.renderingPath = RenderingPath.Forward;
			AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().fullCamera.camera.renderingPath = RenderingPath.Forward;
		}
		else
		{
			AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().RTScamera.camera.renderingPath = RenderingPath.DeferredLighting;
			AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().fullCamera.camera.renderingPath = RenderingPath.DeferredLighting;
		}
	}
	
	/// <summary>
	/// toggleOptions[7] turns shadows on, and toggleOptions[8] then chooses soft over hard. When
	/// [7] is false, [8] is ignored and both sun and moon cast none.
	/// </summary>
	public void ChangeShadows()
	{
		Transform sun = AManager<TimeManager>.getInstance().sunLight;
		Transform moon = AManager<TimeManager>.getInstance().moonLight;
		if(toggleOptions[7])
		{
			if(toggleOptions[8])
			{
				sun.light.shadows = LightShadows.Soft;
				moon.light.shadows = LightShadows.Soft;
			}
			else
			{
				sun.light.shadows = LightShadows.Hard;
				moon.light.shadows = LightShadows.Hard;
			}
		}
		else
		{
			sun.light.shadows = LightShadows.None;
			moon.light.shadows = LightShadows.None;
		}
	}
	
	/// <summary>
	/// toggleOptions[9] enables or disables the SSAO component on all three cameras. Each camera
	/// must carry that component, or GetComponent returns null and the assignment throws.
	/// </summary>
	public void ChangeAmbientOcclusion()
	{
		cameraMain.GetComponent<SSAOEffectDepthCutoff>().enabled = toggleOptions[9];
		cameraFP.GetComponent<SSAOEffectDepthCutoff>().enabled = toggleOptions[9];
		cameraFC.GetComponent<SSAOEffectDepthCutoff>().enabled = toggleOptions[9];
	}
	
	/// <summary>
	/// Returns true when Ctrl, Alt or Shift is held on either side. The anyKey test skips the six
	/// lookups on frames with nothing pressed.
	/// </summary>
	public bool ModifierKey() //checks of a modifier key is currently down
	{
		if(!Input.anyKey)
			return false;
		
		if(Input.GetKey(KeyCode.LeftControl) ||
			Input.GetKey(KeyCode.RightControl) ||
			Input.GetKey(KeyCode.LeftAlt) ||
			Input.GetKey(KeyCode.RightAlt) ||
			Input.GetKey(KeyCode.LeftShift) ||
			Input.GetKey(KeyCode.RightShift))
			return true;
		
		return false;
	}
	
	void Update()
	{
		// An index above -1 means the GUI is waiting to capture a new key for that slot.
		keyMapping = AManager<GUIManager>.getInstance().keyboardMapIndex>-1;
	}
	
    /// <summary>
    /// Pattern shared by most bindings. An unbound slot never fires. With no modifier bound, it
    /// fires on the frame the key goes down, but only if no Ctrl, Alt or Shift is held. With a
    /// modifier bound, it fires when the key goes down while that modifier is held, even if other
    /// modifiers are also down. Example: keys[0]=P with no modifier fires on P alone, not on
    /// Shift+P.
    /// </summary>
    public bool GetPauseKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[0]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[0] == KeyCode.None && Input.GetKeyDown(keys[0]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[0]) && Input.GetKey(modifiers[0]))
			return true;
		
		return false;
    }
	
    /// <summary>
    /// Slot 1, same press-once pattern as the pause key.
    /// </summary>
    public bool GetUnitInfoKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[1]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[1] == KeyCode.None && Input.GetKeyDown(keys[1]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[1]) && Input.GetKey(modifiers[1]))
			return true;

		return false;
    }
	
    public bool GetUnitProfessionKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[2]==KeyCode.None || keyMapping)
			return false;

		if (modifiers[2] == KeyCode.None && Input.GetKeyDown(keys[2]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[2]) && Input.GetKey(modifiers[2]))
			return true;

		return false;
    }
	
    /// <summary>
    /// Slot 3. Slots 2 to 8 all follow the pause-key pattern at their own index.
    /// </summary>
    public bool GetUnitEquipmentKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[3]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[3] == KeyCode.None && Input.GetKeyDown(keys[3]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[3]) && Input.GetKey(modifiers[3]))
			return true;

		return false;
    }
	
    public bool GetUnitPreferencesKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[4]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[4] == KeyCode.None && Input.GetKeyDown(keys[4]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[4]) && Input.GetKey(modifiers[4]))
			return true;

		return false;
    }
	
    public bool GetUnitHaltKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[5]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[5] == KeyCode.None && Input.GetKeyDown(keys[5]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[5]) && Input.GetKey(modifiers[5]))
			return true;

		return false;
    }
	
    public bool GetUnitIdleKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[6]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[6] == KeyCode.None && Input.GetKeyDown(keys[6]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[6]) && Input.GetKey(modifiers[6]))
			return true;

		return false;
    }
	
    public bool GetTabForwardKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(!Input.anyKey)
			return false;
		
		if(keys[7]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[7] == KeyCode.None && Input.GetKeyDown(keys[7]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[7]) && Input.GetKey(modifiers[7]))
			return true;

		return false;
    }
	
    public bool GetTabBackwardKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[8]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[8] == KeyCode.None && Input.GetKeyDown(keys[8]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[8]) && Input.GetKey(modifiers[8]))
			return true;

		return false;
    }
	
    /// <summary>
    /// Camera movement uses GetKey, so it reports true on every frame the key is held. Only Alt and
    /// Ctrl block it, and Shift does not. The modifier branch still uses GetKeyDown, so a modified
    /// binding fires only on the press frame.
    /// </summary>
    public bool GetCameraForwardKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[9]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[9] == KeyCode.None && Input.GetKey(keys[9]) && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
 			return true;
		
		if (Input.GetKeyDown(keys[9]) && Input.GetKey(modifiers[9]))
			return true;

		return false;
    }
	
    public bool GetCameraBackwardKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[10]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[10] == KeyCode.None && Input.GetKey(keys[10]) && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
 			return true;
		
		if (Input.GetKeyDown(keys[10]) && Input.GetKey(modifiers[10]))
			return true;

		return false;
    }	
	
    /// <summary>
    /// Slot 11. Without the anyKey early return, the result is unchanged, because both branches
    /// need the bound key held or pressed.
    /// </summary>
    public bool GetCameraLeftKey()
	{
		if(keys[11]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[11] == KeyCode.None && Input.GetKey(keys[11]) && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
 			return true;
		
		if (Input.GetKeyDown(keys[11]) && Input.GetKey(modifiers[11]))
			return true;

		return false;
    }
	
    public bool GetCameraRightKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[12]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[12] == KeyCode.None && Input.GetKey(keys[12]) && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
 			return true;
		
		if (Input.GetKeyDown(keys[12]) && Input.GetKey(modifiers[12]))
			return true;

		return false;
    }
	
    /// <summary>
    /// Zoom and rotate keys fire on every frame they are held, like camera movement. Unlike
    /// movement, ModifierKey also lets Shift block them.
    /// </summary>
    public bool GetCameraZoomInKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[13]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[13] == KeyCode.None && Input.GetKey(keys[13]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[13]) && Input.GetKey(modifiers[13]))
			return true;

		return false;
    }
	
    public bool GetCameraZoomOutKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[14]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[14] == KeyCode.None && Input.GetKey(keys[14]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[14]) && Input.GetKey(modifiers[14]))
			return true;

		return false;
    }
	
    public bool GetCameraRotateLeftKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[15]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[15] == KeyCode.None && Input.GetKey(keys[15]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[15]) && Input.GetKey(modifiers[15]))
			return true;

		return false;
    }
	
    public bool GetCameraRotateRightKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[16]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[16] == KeyCode.None && Input.GetKey(keys[16]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[16]) && Input.GetKey(modifiers[16]))
			return true;

		return false;
    }
	
    /// <summary>
    /// Depth down is slot 17, depth up is slot 18, and the grid toggle below uses slot 22, out of
    /// index order.
    /// </summary>
    public bool GetDepthLevelDownKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[17]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[17] == KeyCode.None && Input.GetKeyDown(keys[17]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[17]) && Input.GetKey(modifiers[17]))
			return true;

		return false;
    }
	
    public bool GetGridToggleKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[22]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[22] == KeyCode.None && Input.GetKeyDown(keys[22]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[22]) && Input.GetKey(modifiers[22]))
			return true;

		return false;
    }
	
    public bool GetDepthLevelUpKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[18]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[18] == KeyCode.None && Input.GetKeyDown(keys[18]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[18]) && Input.GetKey(modifiers[18]))
			return true;

		return false;
    }
	
    /// <summary>
    /// Slot 19 defaults to Escape from Start.
    /// </summary>
    public bool GetMenuKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[19]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[19] == KeyCode.None && Input.GetKeyDown(keys[19]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[19]) && Input.GetKey(modifiers[19]))
			return true;

		return false;
    }
	
    public bool GetCancelKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[20]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[20] == KeyCode.None && Input.GetKeyDown(keys[20]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[20]) && Input.GetKey(modifiers[20]))
			return true;

		return false;
    }
	
	public bool GetStructureRotateKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[21]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[21] == KeyCode.None && Input.GetKeyDown(keys[21]) && !ModifierKey())
 			return true;
		
		if (Input.GetKeyDown(keys[21]) && Input.GetKey(modifiers[21]))
			return true;

		return false;
    }
	
	/// <summary>
	/// Slot 23 fires while held, and only Alt and Ctrl block it, as with camera movement.
	/// </summary>
	public bool GetHoverInfoKey()
	{
		if(!Input.anyKey)
			return false;
		
		if(keys[23]==KeyCode.None || keyMapping)
			return false;
		
		if (modifiers[23] == KeyCode.None && Input.GetKey(keys[23]) && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
 			return true;
		
		if (Input.GetKeyDown(keys[23]) && Input.GetKey(modifiers[23]))
			return true;

		return false;
    }
	
	/// <summary>
	/// Format, one value per line: for each index a key name then a modifier name, then each toggle
	/// as True or False, then speeds and volumes, draw distance, notification window size, a skip
	/// count, resolution, full-screen flag, settler window position, and draw-distance bounds. For
	/// example, 24 key slots give 48 lines before the toggles begin. LoadConfig must read this same
	/// order.
	/// </summary>
	public void SaveConfig()
	{
		StreamWriter writer = new StreamWriter("saves/config.sav");
		for(int i=0; i<keys.Length; i++)
		{
			// Enum.GetName stores the readable name, which LoadConfig turns back into a value with
			// Enum.Parse.
			writer.WriteLine(Enum.GetName(typeof(KeyCode),keys[i]));
			writer.WriteLine(Enum.GetName(typeof(KeyCode),modifiers[i]));
		}
		
		for(int i=0; i<toggleOptions.Length; i++)
			writer.WriteLine(toggleOptions[i].ToString());
		
		// Floats are written with the current culture's formatting. float.Parse in LoadConfig uses
		// the same culture.
		writer.WriteLine(scrollSpeed);
		writer.WriteLine(zoomSpeed);
		writer.WriteLine(rotateSpeed);
		writer.WriteLine(musicVolume);
		writer.WriteLine(soundfxVolume);
		writer.WriteLine(drawDistance);
		writer.WriteLine(AManager<GUIManager>.getInstance().transform.GetComponent<NotificationWindow>().windowSize.x);
		writer.WriteLine(AManager<GUIManager>.getInstance().transform.GetComponent<NotificationWindow>().windowSize.y);
		// LoadConfig reads this as a count of integer lines to skip. Writing 0 means none follow.
		writer.WriteLine(0);
		writer.WriteLine(resolution.x); //resolution
		writer.WriteLine(resolution.z); //resolution
		writer.WriteLine(fullScreen);
		writer.WriteLine(AManager<GUIManager>.getInstance().transform.GetComponent<HumanSettlerWindow>().windowRect.x);
		writer.WriteLine(AManager<GUIManager>.getInstance().transform.GetComponent<HumanSettlerWindow>().windowRect.y);
		// These two are written last because LoadConfig reads them only if data remains after the
		// settler window position.
		writer.WriteLine(drawDistanceMin);
		writer.WriteLine(drawDistanceMax);
		
		writer.Flush();
		writer.Close();
	}
	
	public void LoadConfig()
	{
		// Any missing or malformed line makes a Parse call throw. The exception leaves LoadConfig
		// before the graphics settings below are applied.
		StreamReader reader = File.OpenText("saves/config.sav");
		for(int i=0;i<keys.Length; i++)
		{
			keys[i] = (KeyCode)Enum.Parse(typeof(KeyCode),reader.ReadLine());
			modifiers[i] = (KeyCode)Enum.Parse(typeof(KeyCode),reader.ReadLine());
		}
		
		for(int i=0; i<toggleOptions.Length; i++)
			toggleOptions[i] = bool.Parse(reader.ReadLine());
		
		// toggleOptions[4] decides whether the game keeps running while unfocused.
		Application.runInBackground = toggleOptions[4];
		
		
		// Deferred lighting is never restored from the file. Clearing it here makes the
		// ChangeLighting call below select Forward.
		toggleOptions[6] = false;
		// When toggleOptions[13] is set, the camera is switched once during loading.
		if(toggleOptions[13])
			AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().SwitchCamera();
		
		scrollSpeed = float.Parse(reader.ReadLine());
		zoomSpeed = float.Parse(reader.ReadLine());
		rotateSpeed = float.Parse(reader.ReadLine());
		musicVolume = float.Parse(reader.ReadLine());
		soundfxVolume = float.Parse(reader.ReadLine());
		drawDistance = float.Parse(reader.ReadLine());
		AManager<GUIManager>.getInstance().transform.GetComponent<NotificationWindow>().windowSize.x = int.Parse(reader.ReadLine());
		AManager<GUIManager>.getInstance().transform.GetComponent<NotificationWindow>().windowSize.y = int.Parse(reader.ReadLine());
		// Reads the count written as 0 by SaveConfig and discards that many following integer
		// lines, keeping later fields aligned.
		int removeNum = int.Parse(reader.ReadLine());
		for(int i =0;i<removeNum;i++)
		{
			int dummy = int.Parse(reader.ReadLine());
		}
		// Width is read first, then height, matching the x and z written by SaveConfig.
		resolution = new Vector2i(int.Parse(reader.ReadLine()),int.Parse(reader.ReadLine()));
		fullScreen = bool.Parse(reader.ReadLine());
		Screen.SetResolution(resolution.x,resolution.z,fullScreen);
		AManager<GUIManager>.getInstance().transform.GetComponent<HumanSettlerWindow>().windowRect.x = int.Parse(reader.ReadLine());
		AManager<GUIManager>.getInstance().transform.GetComponent<HumanSettlerWindow>().windowRect.y = int.Parse(reader.ReadLine());
		
		// Peek returns -1 at end of stream. A file that ends after the settler window position
		// keeps Start's values of 20 and 60.
		if(reader.Peek() >= 0) 
		{
			drawDistanceMin = float.Parse(reader.ReadLine());
			drawDistanceMax = float.Parse(reader.ReadLine());
		}
		
		reader.Close();
		// Runs after the reader is closed, so the loaded toggles drive lights, rendering path and
		// SSAO.
		ChangeShadows();
		ChangeLighting();
		ChangeAmbientOcclusion();
	}
}
