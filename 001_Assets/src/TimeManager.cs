/*
 * Runs an in-game clock and fires the timed events of the game world. Update adds timeScale ×
 * deltaTime to time, but only while the start menu is closed. Once time passes hour+1 it calls
 * OnTheHour. Every frame it also tints the lights, the sky and the sun/moon billboards by the
 * fraction of the day. OnTheHour rolls the day over at 24, sets the GUI label, counts down the
 * attack and migrant timers, spoils meat, and may call merchant, migrant, invasion and animal
 * spawns. Two save sections registered in Start store a timestamp and the clock state. pause and
 * play switch Unity's global Time.timeScale and remember the speed in use before pausing.
 */
using UnityEngine;
using System;
using System.Text;
using System.IO;
using System.Collections;
using Timber_and_Stone;
using Timber_and_Stone.API;
using Timber_and_Stone.Utility;

public class TimeManager : AManager<TimeManager> {

	TimestampSection timestampSection;
	TimeData timeDataSection;

	//Shared,Save these
	public int day;
	/// <summary>
	/// Hours into the current day, from 0 up to 24; hour holds its floor as of the last OnTheHour
	/// call.
	/// </summary>
	public float time;
	public int hour;
	public string timeOfDay;

	//Static for now
	public float timeScale;
	/// <summary>
	/// Game hours added per second of scaled time; at .0064 one game hour lasts about 156 seconds
	/// (1 / .0064 = 156.25).
	/// </summary>
	public float startTime;

	//Semi-Random
	public int nextAttackDay;
	/// <summary>
	/// Countdown in game hours, lowered by one on every OnTheHour call.
	/// </summary>
	public int nextAttackHour;
	public int nextMigrantDay;
	/// <summary>
	/// Countdown lowered only on hours 6 to 18, so only daytime hours count toward it.
	/// </summary>
	public int nextMigrantHour;

	//Links
	public Texture2D lightTexture;
	public Transform sunLight;
	public Transform moonLight;

	public Material terrainMaterial;

	/// <summary>
	/// Shadow strengths read from the lights in Start; the dawn and dusk fades scale these values.
	/// </summary>
	float moonShadow;
	float sunShadow;
	/// <summary>
	/// The Time.timeScale in use when pause ran; play() restores it.
	/// </summary>
	float lastSpeed = 1;
	
	void Start() {
		timestampSection = new TimestampSection(this);
		GameSave.sections.Add("vanilla.timestamp", timestampSection);
		timeDataSection = new TimeData(this);
		GameSave.sections.Add("vanilla.timedata", timeDataSection);

		day = 1;
		timeOfDay = "Morning";

		timeScale = .0064f;
		startTime = 8f;
		time = startTime;
		// Starts at 8, so the first OnTheHour fires once time passes 9.
		hour = (int)startTime;

		// The integer Random.Range excludes its maximum, so the first attack comes in 16 to 21
		// hours and the first migrant roll in 6 to 12 daytime hours.
		nextAttackHour = UnityEngine.Random.Range(16,22);
		nextMigrantHour = UnityEngine.Random.Range(6,13);

		AManager<GUIManager>.getInstance().UpdateTime(day,timeOfDay);

		moonShadow = moonLight.light.shadowStrength;
		sunShadow = sunLight.light.shadowStrength;
	}
	
	void Update() {
		if (!AManager<GUIManager>.getInstance().inStartMenu) 
			time += (timeScale * Time.deltaTime);

		// At most one call per frame, but OnTheHour recomputes hour from floor(time), so a large
		// jump in time is caught up in that single call.
		if(time > hour + 1) {
			OnTheHour();
		}

		// Texture column = time/24 × 256, e.g. time 12 gives column 128. Rows 2, 1 and 0 hold the
		// light, ambient and fog colours.
		sunLight.GetComponent<Light>().color = lightTexture.GetPixel((int)((time / 24) * 256),2);
		moonLight.GetComponent<Light>().color = lightTexture.GetPixel((int)((time / 24) * 256),2);
		RenderSettings.ambientLight = lightTexture.GetPixel((int)((time / 24) * 256),1);
		RenderSettings.fogColor = lightTexture.GetPixel((int)((time / 24) * 256),0);

		Transform sky = AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().sky;
		Transform sBill = sky.FindChild("Sun/SunLight/SunBillboard");
		Transform mBill = sky.FindChild("Sun/MoonLight/MoonBillboard");

		sky.FindChild("skydome").renderer.material.SetTextureOffset ("_MainTex", new Vector2((time / 24),0));
		// The sun pivot turns 15 degrees per hour (360/24), so its x angle is 0 at time 6 and 180
		// at time 18.
		sky.FindChild("Sun").transform.localEulerAngles = new Vector3(-90 + (time*15), 250, 0);

		// During hour 5, d = 6 − time falls from 1 to 0. At 5.25, d = .75, so the sun billboard is
		// at .25 brightness and the moon's at .75. The enabled flags on the lights stay as the
		// night branch left them.
		if(hour == 5) {
			float d = 6 - time;
			sBill.renderer.material.SetColor("_SunColor",new Color(1 - d, 1 - d, 1 - d, 1));
			mBill.renderer.material.SetColor("_SunColor",new Color(d, d, d, 1));
			
			moonLight.light.shadowStrength = 0f;
			sunLight.light.shadowStrength = (1 - d) * sunShadow;
		}
		else if(hour == 19) {
			// During hour 19, d rises from 0 to 1. The sun fades out, the moon fades in, and the
			// moon shadow falls from full strength toward 0.
			float d = time-19;
			sBill.renderer.material.SetColor("_SunColor",new Color(1 - d, 1 - d, 1 - d, 1));
			mBill.renderer.material.SetColor("_SunColor",new Color(d, d, d, 1));
			
			sunLight.light.shadowStrength = 0f;
			moonLight.light.shadowStrength = (1-d) * moonShadow;
		}
		else if(hour < 5 || hour > 19) {
			sBill.renderer.material.SetColor("_SunColor",new Color(0, 0, 0, 1));
			mBill.renderer.material.SetColor("_SunColor",new Color(1, 1, 1, 1));
			
			moonLight.light.enabled = true;
			sunLight.light.enabled = false;

			if(hour == 4) {
				// Over hour 4 the moon shadow falls from full strength at 4.0 toward 0 near 5.0,
				// ahead of the dawn branch.
				moonLight.light.shadowStrength = (5 - time) * moonShadow;
			}
			else if(hour == 20) {
				moonLight.light.shadowStrength = moonShadow;
			}
		}
		else {
			if(hour == 18) {
				// Over hour 18 the sun shadow falls from full strength to 0 before dusk.
				sunLight.light.shadowStrength = (19 - time) * sunShadow;
			}
			else {
				sunLight.light.shadowStrength = sunShadow;
			}
			
			sBill.renderer.material.SetColor("_SunColor",new Color(1, 1, 1, 1));
			mBill.renderer.material.SetColor("_SunColor",new Color(0, 0, 0, 1));

			moonLight.light.enabled = false;
			sunLight.light.enabled = true;
		}

	}
	
	public void pause() {
		// Returns early when already paused, so lastSpeed is not overwritten with 0.
		if(AManager<WorldManager>.getInstance().paused) {
			return;
		}
		lastSpeed = Time.timeScale;
		Time.timeScale = 0;
		AManager<GUIManager>.getInstance().AddTextLine("Game Paused.",null,false);
		AManager<WorldManager>.getInstance().paused = true;
	}
	public void play() {
		play(lastSpeed);
	}
	public void play(float speed) {
		// Speeds below 1 are raised to 1. A call that matches the current scale returns without a
		// message and leaves the paused flag as it is.
		if(speed < 1) {
			speed = 1;
		}
		if(Time.timeScale == speed) {
			return;
		}
		Time.timeScale = speed;
		// Any scale above 1.5 is reported as "Double".
		AManager<GUIManager>.getInstance().AddTextLine("Game Speed: " + ((Time.timeScale > 1.5f) ? "Double" : "Normal") + ".",null,false);
		AManager<WorldManager>.getInstance().paused = false;
	}
	
	public bool isDayTime() {
		// True for hours 6 through 18 inclusive, the same range that counts down migrants.
		if(hour < 6 || hour > 18) {
			return false;
		}
		return true;
	}
	
	public void OnTheHour() {
		hour = Mathf.FloorToInt(time);
		
		// Passing 24 resets time to exactly 0, so any fraction of an hour past 24 is dropped.
		if(hour >= 24) {
			time = 0;
			hour = 0;
			day++;
		}
		
		if(hour == 0 || hour == 1) {
			timeOfDay = "Midnight";
		}
		else if(hour == 2 || hour == 3) {
			timeOfDay = "Late Night";
		}
		else if(hour == 4 || hour == 5) {
			timeOfDay = "Dawn";
		}
		else if(hour == 6 || hour == 7) {
			timeOfDay = "Early Morning";
		}
		else if(hour == 8 || hour == 9) {
			timeOfDay = "Morning";
		}
		else if(hour == 10 || hour == 11) {
			timeOfDay = "Late Morning";
		}
		else if(hour == 12 || hour == 13) {
			timeOfDay = "Midday";
		}
		else if(hour == 14 || hour == 15) {
			timeOfDay = "Afternoon";
		}
		else if(hour == 16 || hour == 17) {
			timeOfDay = "Late Afternoon";
		}
		else if(hour == 18 || hour == 19) {
			timeOfDay = "Dusk";
		}
		else if(hour == 20 || hour == 21) {
			timeOfDay = "Evening";
		}
		else if(hour == 22 || hour == 23) {
			timeOfDay = "Night";
		}

		// Attacks count every hour, migrants only daytime hours.
		nextAttackHour--;
		if(hour >= 6 && hour <= 18) {
			nextMigrantHour--;
		}
		
		FoodSpoilage();
		
		AManager<GUIManager>.getInstance().UpdateTime(day,timeOfDay);
		
		// At 8, 12 and 16 there is a 50% chance of a merchant spawn call.
		if(hour == 8 || hour == 12 || hour == 16) {
			if(UnityEngine.Random.value < .5) {
				AManager<UnitManager>.getInstance().SpawnMerchant(Vector3.zero);
			}
		}
		if(nextMigrantHour <= 0) {
			nextMigrantHour = UnityEngine.Random.Range(6,13);
			

			int cu = AManager<UnitManager>.getInstance().LiveUnitCount();
			// Needs meat ≥ 30 × (units + 1), e.g. 4 units need 150. Also needs units/50 below a
			// random value in [.1, 1]. With 25 units the chance is about (1 − .5)/.9 ≈ 56%; at 50
			// or more units it never passes.
			if(AManager<ResourceManager>.getInstance().materials[(int)FoodResource.MEAT] >= (cu+1) * 30 && ((float)cu / 50f) < ((UnityEngine.Random.value*.9f) + .1f)) {
				AManager<UnitManager>.getInstance().Migrate(Vector3.zero);
			}
		}
		if(nextAttackHour <= 0) {
			// Next attack in 14 to 28 hours.
			nextAttackHour = UnityEngine.Random.Range(14,29);

			// The flag is true when time is outside 6 to 18.
			AManager<UnitManager>.getInstance().Invade((time > 18 || time < 6));
		}
		
		// A 1-in-6 chance per hour, only while fewer than 20 wild animals exist. Each species is
		// then rolled on its own, e.g. animalBoar .3 gives a 30% chance.
		if(UnityEngine.Random.Range(0,6) == 1 && AManager<UnitManager>.getInstance().wildFaunaUnits.Count < 20) {
			if(UnityEngine.Random.Range(0,100) < (AManager<WorldManager>.getInstance().animalBoar*100)) {
				AManager<UnitManager>.getInstance().AddAnimal("boar", Vector3.zero, false);
			}
			if(UnityEngine.Random.Range(0,100) < (AManager<WorldManager>.getInstance().animalChicken*100)) {
				AManager<UnitManager>.getInstance().AddAnimal("chicken",Vector3.zero, false);
			}
			if(UnityEngine.Random.Range(0,100) < (AManager<WorldManager>.getInstance().animalSheep*100)) {
				AManager<UnitManager>.getInstance().AddAnimal("sheep",Vector3.zero, false);
			}
		}
		// Every six hours food production is recalculated; the autosave waits until more than 180
		// seconds since level load.
		if(hour == 0 || hour == 6 || hour == 12 || hour == 18) {
			AManager<ResourceManager>.getInstance().CalculateFoodProduction();
			if(Time.timeSinceLevelLoad > 180) {
				AManager<WorldManager>.getInstance().SaveGame();
			}
		}
	}
	
	void FoodSpoilage() {
		int meatCount = AManager<ResourceManager>.getInstance().materials[(int)FoodResource.MEAT];
		// Removes 2% of the meat, rounded down, e.g. 149 meat loses 2; below 50 meat nothing
		// spoils.
		AManager<ResourceManager>.getInstance().ReduceResource((int)FoodResource.MEAT,Mathf.FloorToInt((float)meatCount * .02f));
		foreach(WildFauna wild in AManager<UnitManager>.getInstance().wildFaunaUnits.GetComponentList<WildFauna>()) {
			wild.CheckHunger();
		}
	}

	public string GetRealtimeDate() {
		// Month name, day, and 12-hour clock time from the real system clock.
		return (DateTime.Now.ToString("MMMM dd h:mm tt"));
	}

	/// <summary>
	/// Coroutine meant for StartCoroutine. It runs one frame at scale 1 and always ends at scale 0,
	/// whatever the scale was before; lastSpeed is left unchanged.
	/// </summary>
	public IEnumerator AdvanceOneFrame ()
	{
		Time.timeScale = 1f;
		yield return null;
		Time.timeScale = 0f;
	}

	private class TimestampSection : ISaveSection {

		private TimeManager parent;

		public TimestampSection(TimeManager parent) {
			this.parent = parent;
		}

		public float priority { get { return 1; } }
		
		/// <summary>
		/// Writes the current real-world time as UTF-8 text under version 1.
		/// </summary>
		public void Save(Stream bytes, out ushort version) { //Save timestamp for main menu
			version = 1;
			string timestamp = DateTime.Now.ToString();
			bytes.WriteBytes (Encoding.UTF8.GetBytes(timestamp));
		}
		public void Load(Stream stream, ushort version) {
			// A null stream leaves everything as it is.
			if (stream == null)
				return;
			var reader = new StreamReader(stream, Encoding.UTF8);
			var timestamp = reader.ReadToEnd();
		}
	}

	private class TimeData : ISaveSection {

		private TimeManager parent;

		public TimeData(TimeManager parent) {
			this.parent = parent;
		}

		public float priority { get { return -20; } }
		
		/// <summary>
		/// Version 2 layout: day (int), time (float), nextAttackHour (int), nextMigrantHour (int);
		/// the Load methods read these back in the same order.
		/// </summary>
		public void Save(Stream stream, out ushort version)  {
			version = 2;
			stream.WriteBytes (parent.day.GetBytes ());
			stream.WriteBytes (parent.time.GetBytes ());
			stream.WriteBytes (parent.nextAttackHour.GetBytes ());
			stream.WriteBytes (parent.nextMigrantHour.GetBytes ());
		}
		public void Load(Stream stream, ushort version)  {
			if (stream == null) return;
			// Versions other than 1 and 2 load nothing.
			switch (version) {
			case 1:
				LoadVersion1(stream);
				break;
			case 2:
				LoadVersion2(stream);
				break;
			}
		}
		private void LoadVersion1(Stream stream) {
			parent.day = stream.GetInt32();
			parent.time = stream.GetSingle();
			// Version 1 counters are remapped. For non-negative values, attack becomes 3–26 (e.g.
			// 50 → 50 % 24 + 3 = 5) and migrant becomes 3–12.
			parent.nextAttackHour = stream.GetInt32()%24+3;
			parent.nextMigrantHour = stream.GetInt32()%10+3;
			parent.OnTheHour();
		}
		private void LoadVersion2(Stream stream) {
			parent.day = stream.GetInt32();
			parent.time = stream.GetSingle();
			parent.nextAttackHour = stream.GetInt32();
			parent.nextMigrantHour = stream.GetInt32();
			// Resyncs hour and timeOfDay from the loaded time. It also runs the hourly events and
			// lowers the loaded countdowns by one.
			parent.OnTheHour();
		}
	}
}
