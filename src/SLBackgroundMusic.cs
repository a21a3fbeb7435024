/*
 * Plays the current theme's background music, switching tracks by lowering the AudioSource volume
 * to zero, swapping the clip, then raising it back to one. A ThemeChanged event starts the switch
 * using the scene object named "Theme", and a lazily found static instance gives other code
 * access.
 */
using UnityEngine;
using System.Collections;

public class SLBackgroundMusic : MonoBehaviour {

	private AudioSource audioSource;
	public float yieldTime = 0.2f;
	public float delta = 0.1f;

	private static SLBackgroundMusic _instance;
	public static SLBackgroundMusic instance
	{
		get
		{
			if(!_instance)
			{
				_instance = FindObjectOfType(typeof(SLBackgroundMusic)) as SLBackgroundMusic;
				if (_instance == null)
				{
					Debug.LogError("There needs to be one active SLBackgroundMusic script on a GameObject in your scene.");
				}
			}
			
			return _instance;
		}
	}

	void Awake()
	{
		USEventManager.StartListening("ThemeChanged", OnThemeChanged);
		this.audioSource = this.GetComponent<AudioSource>();
	}

	void OnDestroy()
	{
		USEventManager.StopListening("ThemeChanged", OnThemeChanged);
	}

	void OnThemeChanged()
	{
		USTheme currentTheme = GameObject.Find("Theme").GetComponent<USTheme>();
		this.SetBackgroundMusic(currentTheme.backgroundMusic);
	}

	public void SetBackgroundMusic(AudioClip music)
	{
		// A fade still running from an earlier change stops, so only one coroutine sets the volume.
		StopAllCoroutines();
		StartCoroutine(FadeOutIn(music));
	}

	IEnumerator FadeOutIn(AudioClip music)
	{
		// Volume drops by delta every yieldTime seconds; with defaults 0.1 and 0.2, a fade from 1
		// takes ten steps, about two seconds.
		while (this.audioSource.volume > 0.0f)
		{
			this.audioSource.volume -= this.delta;
			yield return new WaitForSeconds(this.yieldTime);
		}

		this.audioSource.clip = music;
		this.audioSource.Play();

		// FadeIn runs as its own coroutine on this component, so a later SetBackgroundMusic stops
		// it too.
		StartCoroutine(FadeIn());
	}

	IEnumerator FadeIn()
	{
		while (this.audioSource.volume < 1.0f)
		{
			this.audioSource.volume += this.delta;
			yield return new WaitForSeconds(this.yieldTime);
		}
	}
}
