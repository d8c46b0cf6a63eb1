/*
 * Picks background music for this object's AudioSource. Outside a game it queues intro clips one
 * after another. In a game a timer fires every 15 to 40 seconds and may start a day, night or
 * wealthy track, or a short sting, chosen by the hour. No Play method interrupts a clip that is
 * already playing.
 */
using UnityEngine;
using System.Collections;

public class MusicManager : AManager<MusicManager> {
	public AudioClip[] dayMusic;
	public AudioClip[] nightMusic;
	public AudioClip[] attackMusic;
	public AudioClip[] wealthyMusic;
	public AudioClip[] dayStings;
	public AudioClip[] nightStings;
	public AudioClip[] introMusic;
	public float counter=0;
	private bool introPending=false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// introPending stays true through the coroutine's one-second wait, so frames in that gap
		// do not start extra coroutines.
		if (!AManager<GUIManager>.getInstance().inGame&&!audio.isPlaying&&!introPending) {
			introPending = true;
			StartCoroutine(PlayIntroTrack());
		}
		// counter keeps falling while outside a game, so the first check runs on the first in-game
		// frame. Integer Random.Range excludes its max, which gives a 1 in 8 chance of a full
		// track, and otherwise a 1 in 3 chance of a sting.
		if (AManager<GUIManager>.getInstance().inGame&&counter<0) {
			counter = Random.Range(15f,40f);
			if (Random.Range(0,8)==1) {
				int hour = AManager<TimeManager>.getInstance().hour;
				// Day covers hours 7 to 17 inclusive.
				if (hour<18&&hour>6) {
					if (Random.Range(0,4)==1&&AManager<ResourceManager>.getInstance().getWealth()>4000) {
						PlayWealthyTrack();
					} else {
						PlayDayTrack();
					}
				} else {
					PlayNightTrack();
				}
			} else if (Random.Range(0,3)==1) {
				int hour = AManager<TimeManager>.getInstance().hour;
				if (hour<18&&hour>6) {
					PlayMusicStingDay();
				} else {
					PlayMusicStingNight();
				}
			}
		}
		counter-=1*Time.deltaTime;
	}
	
	IEnumerator PlayIntroTrack() {
		yield return new WaitForSeconds(1);
		audio.volume = AManager<Options>.getInstance().musicVolume;
		audio.clip = introMusic[Random.Range(0,introMusic.Length)];
		audio.Play();
		introPending = false;
	}
	
	/// <summary>
	/// Volume is set before the isPlaying check, so a changed option also reaches the clip already
	/// playing. Each clip array must be non-empty, since Random.Range(0,0) yields index 0.
	/// </summary>
	public void PlayWealthyTrack() {
		audio.volume = AManager<Options>.getInstance().musicVolume;
		if(audio.isPlaying)
			return;
		audio.clip = wealthyMusic[Random.Range(0,wealthyMusic.Length)];
		audio.Play();
	}
	
	public void PlayDayTrack() {
		audio.volume = AManager<Options>.getInstance().musicVolume;
		if(audio.isPlaying)
			return;
		audio.clip = dayMusic[Random.Range(0,dayMusic.Length)];
		audio.Play();
	}
	
	public void PlayNightTrack() {
		audio.volume = AManager<Options>.getInstance().musicVolume;
		if(audio.isPlaying)
			return;
		audio.clip = nightMusic[Random.Range(0,nightMusic.Length)];
		audio.Play();
	}
	
	public void PlayAttackTrack() {
		audio.volume = AManager<Options>.getInstance().musicVolume;
		if(audio.isPlaying)
			return;
		audio.clip = attackMusic[Random.Range(0,attackMusic.Length)];
		audio.Play();
	}
	
	public void PlayMusicStingDay() {
		audio.volume = AManager<Options>.getInstance().musicVolume;
		if(audio.isPlaying)
			return;
		audio.clip = dayStings[Random.Range(0,dayStings.Length)];
		audio.Play();
	}
	
	public void PlayMusicStingNight() {
		audio.volume = AManager<Options>.getInstance().musicVolume;
		if(audio.isPlaying)
			return;
		audio.clip = nightStings[Random.Range(0,nightStings.Length)];
		audio.Play();
	}
}
