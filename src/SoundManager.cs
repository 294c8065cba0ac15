using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//###########################################
//NOTE: the order in which sound and music clips are played need to be set from the Execution Order menu item under File->Project setting->Script Execution Order
//###########################################

public sealed class SoundManager : MonoBehaviour {
	static string MUSIC_PARAM = "MusicVolume";
	static string SOUND_PARAM = "SoundVolume";
	public AudioSource[] ringAudioSources;
	int ringSourceToPlay;
	
	public static SoundManager GetInstance
	{
		get 
		{
			return myInstance;
		}
	}
	
	public enum SoundType
	{
		Music,
		VO,
		Environment,
		GameSounds,
		GUISounds
	}
	
	static SoundManager myInstance;

	bool     musicOn     = true;
	bool     soundsOn    = true;	
	float    guiSoundVolume = 1f;
	float    soundVolume = 1f;
	float    musicVolume = 0.7f;
	public float volumeScalingFactor = 1f;
	
	//this is used for music that plays the intro then plays a loop forever from there
	public AudioSource currentMusicSource;
	AudioClip currentMusicClip;
	Transform myTransform;
	
	List<AudioSource> soundPool;
	List<AudioSource> playingSoundsPool;
	List<AudioSource> musicPool;
	List<AudioSource> loopingPool;
	
	public float voVolume;
	public float environmentVolume; 
	public float gameVolume; 
	public float guiVolume;
	public float musicSoundVolume;
	public bool IsMuted;
	
	AudioClip musicLoopClip;
	
	void Awake() {
	    myInstance = this;
        
		name = myInstance.GetType().ToString();
		guiSoundVolume = volumeScalingFactor;
		soundVolume = gameVolume * volumeScalingFactor;
		musicVolume = musicSoundVolume * volumeScalingFactor;
		
		//assign prefs if set
		if(KeychainPrefs.HasKey(MUSIC_PARAM))
		{
			musicVolume = KeychainPrefs.GetFloat(MUSIC_PARAM);
		}
		else
		{
			KeychainPrefs.SetFloat(MUSIC_PARAM, musicVolume);
		}
		if(KeychainPrefs.HasKey(SOUND_PARAM))
		{
			soundVolume = KeychainPrefs.GetFloat(SOUND_PARAM);
			guiSoundVolume = KeychainPrefs.GetFloat(SOUND_PARAM);
		}
		else
		{
			KeychainPrefs.SetFloat(SOUND_PARAM, soundVolume);
			guiSoundVolume = soundVolume;
		}
		
		//init the sound pool with the max amount of sounds playing at once
		soundPool = new List<AudioSource>();
		musicPool = new List<AudioSource>();
		loopingPool = new List<AudioSource>();
		playingSoundsPool = new List<AudioSource>();
		
		DontDestroyOnLoad(gameObject);
		
		myTransform = transform;	
		
		if (name != GetType().ToString())
		{
#if DEBUG_BUILD 
            Debug.LogError(string.Format("Sound Manager game object is named {0} not {1}, name overriden!", name, GetType().ToString()));
#endif
			name = GetType().ToString();
		}
	}
	
	public void ClearCache()
	{
		currentMusicSource = null;
		currentMusicClip = null;
	}
	
	public AudioSource CreateNewAudioSource()
	{
		AudioSource newSourceToReturn = GetInstance.gameObject.AddComponent<AudioSource>();
		newSourceToReturn.playOnAwake = false;
		soundPool.Add(newSourceToReturn);
		newSourceToReturn.volume = soundVolume;
		return newSourceToReturn;
		
	}
	public AudioSource CreateNewAudioSource(GameObject source)
	{
		if (source != null)
		{
			AudioSource newSourceToReturn = source.AddComponent<AudioSource>();
			newSourceToReturn.playOnAwake = false;
			soundPool.Add(newSourceToReturn);
			newSourceToReturn.volume = soundVolume;
			return newSourceToReturn;
		}
		return null;
	}
	
	public float GetMusicVol()
	{
		return musicVolume;
	}
	
	public float GetSoundVol()
	{
		return soundVolume;
	}
	
	public float GetGuiSoundVol()
	{
		return guiSoundVolume;
	}
	
	
	public void SetMusicVol(float newVal)
	{
		musicVolume = newVal;
		KeychainPrefs.SetFloat(MUSIC_PARAM, musicVolume);
		
		//update all the music sources to the new volume
		for (int i = 0; i < musicPool.Count; i++)
		{
			musicPool[i].volume = musicVolume;
		}
		
	}
	
	public void MuteGameSound()
	{
		soundVolume = 0;
		IsMuted = true;
		UpdateExistingSounds(0);
	}
	
	public void UnmuteGameSound()
	{
		soundVolume = guiSoundVolume;
		IsMuted = false;
		UpdateExistingSounds(soundVolume);
	}
	
	public void SetSoundVol(float newVal)
	{
		//we want to always represent game value
		guiSoundVolume = newVal;
		//if game is paused and not muted AND its currently muted from pausing
		if(Time.timeScale == 0 && !IsMuted)
		{
			soundVolume = newVal;
			UpdateExistingSounds(soundVolume);
			KeychainPrefs.SetFloat(SOUND_PARAM, soundVolume);
		}
		else
		{
			KeychainPrefs.SetFloat(SOUND_PARAM, newVal);
		}
	}
	
	void UpdateExistingSounds(float vol)
    {
		for (int i = 0; i < playingSoundsPool.Count; i++)
		{
			if(!playingSoundsPool[i].clip.name.Contains("GUI"))
			{
				playingSoundsPool[i].volume = soundVolume;
			}
		}
		
		for (int i = 0; i < soundPool.Count; i++)
		{
			soundPool[i].volume = soundVolume;
		}
		
		for (int i = 0; i < loopingPool.Count; i++)
		{
			loopingPool[i].volume = soundVolume;
		}
	}
	
	public void CleanAllSources()
    {
        StopAllCoroutines();
		for (int i = 0; i < soundPool.Count; i++)
		{
			Destroy(soundPool[i]);
		}
		
		for (int i = 0; i < playingSoundsPool.Count; i++)
		{
			Destroy(playingSoundsPool[i]);
		}
		
		for (int i = 0; i < musicPool.Count; i++)
		{
			Destroy(musicPool[i]);
		}
		
		for (int i = 0; i < loopingPool.Count; i++)
		{
			Destroy(loopingPool[i]);
		}
		
		soundPool = new List<AudioSource>();
		musicPool = new List<AudioSource>();
		playingSoundsPool = new List<AudioSource>();
		loopingPool = new List<AudioSource>();
	}
	
	public void RemoveAndDestroyLoopingSound(AudioSource toDestroy){
		loopingPool.Remove(toDestroy);
		Destroy(toDestroy);
	}
	
	public void SetMusicOn(bool on)
	{
		musicOn =  on;
	}
	
	
	public void SetSoundOn(bool on)
	{
		soundsOn = on;
		if (on == true)
		{
			AudioListener.volume = 1;
		}
		else
		{
			AudioListener.volume = 0;
		}
	}
	
	public bool GetMusicOn()
	{
		return musicOn;
	}
	
	public bool GetSoundOn()
	{
		return soundsOn;
	}
	
	AudioSource GetAvailableAudioSource()
	{
		if (soundPool.Count > 0)
		{
			AudioSource toReturn = soundPool[0];
			soundPool.Remove(toReturn);		
			return toReturn;
		}
		AudioSource source = GetInstance.gameObject.AddComponent<AudioSource>();
		source.playOnAwake = false;
		return source;
	}
	
	IEnumerator ReturnToPool(AudioSource source, float wait)
	{
		yield return new WaitForSeconds(wait);
		playingSoundsPool.Remove(source);
		soundPool.Add(source);
	}
	
	void AddSoundToPool(AudioSource toAdd, SoundType type)
	{
		if (type == SoundType.Music)
			musicPool.Add(toAdd);
		else
			playingSoundsPool.Add(toAdd);
	}
	
	//preferred method of playing sounds - allows all sounds all over the app to be pooled
	public AudioSource PlaySoundNoSource(AudioClip sound, float volume, SoundType soundType,float pitch = 1,  float pan = 0)
	{
		if (soundType == SoundType.VO && AlreadyPlayingVO())
		{
			return null;
		}
		
		AudioSource source = GetAvailableAudioSource();
		source.pitch = pitch;
		source.volume = volume * GetVolumeByType(soundType);
		source.loop = false;
		source.clip = sound;
		source.pan = pan;
		source.Play();
		source.transform.parent = myTransform;
		AddSoundToPool(source, soundType);

		GetInstance.StartCoroutine(ReturnToPool(source, sound.length * Time.timeScale));

		return source;
	}
	
	public void PlayRingSound(float pitch)
	{
		AudioSource source = ringAudioSources[(ringSourceToPlay++) % ringAudioSources.Length];
		source.volume = GetSoundVol() * GetVolumeByType(SoundType.GameSounds);
		source.pitch = pitch;

		source.Play();
	}
	
	//preferred method of playing sounds - allows all sounds all over the app to be pooled
	public AudioSource PlaySoundLoopingNoSource(AudioClip sound, SoundType soundType, bool music=false)
	{
		return PlaySoundLoopingNoSource(sound, soundVolume, soundType, music);
	}
	
	public AudioSource PlaySoundLoopingNoSource(AudioClip sound, float volume, SoundType soundType, bool music)
	{
		AudioSource source = GetInstance.gameObject.AddComponent<AudioSource>();
		source.loop = true;
		source.clip = sound;
		source.Play();
		if (music)
		{
			soundPool.Remove(source);
			musicPool.Add(source);
			source.volume = musicVolume;
		}
		else
		{
			loopingPool.Add(source);
			source.volume = volume;
		}
		
		source.volume *= GetVolumeByType(soundType);
		return source;
	}
	
	public void PlaySoundNoPool(AudioSource audioSource, AudioClip clip)
	{
		if (!audioSource.isPlaying)
		{
			audioSource.clip = clip;
			audioSource.volume = soundVolume;
			audioSource.Play();
		}
	}
	
	public void PlaySound(AudioSource audioSource, AudioClip clip)
	{
		PlaySound(audioSource, clip, soundVolume);
	}
	
	public void PlaySound(AudioSource audioSource, AudioClip clip, float volume)
	{
		if(soundsOn)
		{
			if (audioSource == null || audioSource.isPlaying)
			{
				PlayWithTmpAudioSource(clip, volume);
			}
			else
			{
				audioSource.volume = volume;
				audioSource.clip = clip;
				if (audioSource.enabled == true)
				{
					audioSource.Play();
				}
			}
		}
	}
	
	void PlayWithTmpAudioSource(AudioClip clip, float volume)
	{
		AudioSource source = GetAvailableAudioSource();
		source.volume = volume;
		source.clip = clip;
		source.Play();
		GetInstance.StartCoroutine(ReturnToPool(source, source.clip.length));
	}
	
	
	public void PlayMusic(AudioSource audioSource, AudioClip clip, bool loop)
	{
		currentMusicSource = audioSource;
		currentMusicClip = clip;
		if (musicOn)
		{
			audioSource.clip = clip;
			audioSource.loop = loop;
			audioSource.volume = musicVolume;
			
			audioSource.Play();	
		}
	}
	
	public void SkipToMusicLoop()
    {
		if (currentMusicSource == null)
		{
			return;
		}

		if (!currentMusicSource.loop)
		{
			foreach (AudioSource source in musicPool)
			{
				source.Stop();
			}
			musicPool.Clear();
			musicPool = new List<AudioSource>();

			if (!IsPlaying(musicLoopClip))
			{
				currentMusicSource = PlaySoundLoopingNoSource(musicLoopClip, SoundType.Music, true);
			}
		}
		else if (!currentMusicSource.isPlaying)
		{
			currentMusicSource.Play();
		}
	}
	
	public IEnumerator StartMusic(AudioClip intro, AudioClip loop)
    {
		if (!IsPlaying(intro) && !IsPlaying(loop))
		{
			currentMusicSource = PlaySoundNoSource(intro, musicVolume, SoundType.Music);
		}
		
		musicLoopClip = loop;
		
		yield return new WaitForSeconds(intro.length * Time.timeScale*.98f);
		if (!Singleton<PlayerController>.GetInstance.dead && !Singleton<PlayerController>.GetInstance.isPlayingDeath && !Singleton<PlayerController>.GetInstance.dying && !IsPlaying(musicLoopClip))
		{
			currentMusicSource = PlaySoundLoopingNoSource(loop, SoundType.Music, true);
		}
	}
	
	public void PlayMusic(AudioClip intro, AudioClip loop)
	{
		if(GetMusicOn())
		{
            StopMusic();
		}
		
		GetInstance.StartCoroutine(StartMusic(intro, loop));
	}
	
	public void StopMusic()
	{
		if (currentMusicSource != null)
		{
			currentMusicSource.Stop();
		}
	}
	
	public void PauseMusic()
	{
		if (currentMusicSource != null)
		{
			currentMusicSource.Pause();
		}
	}
	
	public void PlayMusicLoop(AudioClip loop)
	{
		if (currentMusicSource != null)
		{
			currentMusicSource.clip = loop;
			currentMusicSource.volume = GetMusicVol();	
			currentMusicSource.Play();
		}
		else
		{
			currentMusicSource = PlaySoundLoopingNoSource(loop,SoundType.Music, true);
		}
	}

	public void RestartMusic()
	{
		if (currentMusicSource != null)
		{
			currentMusicSource.clip = currentMusicClip;	
			currentMusicSource.Play();
		}
	}
	
	public bool IsPlaying(AudioClip target)
	{
		foreach (AudioSource source in playingSoundsPool)
		{
			if (source != null && source.clip.name == target.name)
			{
				return true;
			}
		}
		foreach (AudioSource source in musicPool)
		{
			if (source != null && source.isPlaying && source.clip.name == target.name)
			{
				return true;
			}
		}
		
		if (currentMusicClip && currentMusicClip.name == target.name)
		{
			return true;
		}

		return false;
	}
	
	public float GetVolumeByType(SoundType soundType)
	{
		if(soundType == SoundType.VO)
		{
			return voVolume;
		}
		
		if(soundType == SoundType.Environment)
		{
			return environmentVolume;	
		} 
		
		if(soundType  == SoundType.GameSounds)
		{
			return gameVolume;	
		} 
		
		if(soundType == SoundType.GUISounds)
		{
			return guiVolume;	
		}
		
		if(soundType == SoundType.Music)
		{
			return musicSoundVolume;	
		}

		return 1;
	}
	
	bool AlreadyPlayingVO()
	{
		foreach (AudioSource source in playingSoundsPool)
		{
			if (source != null && source.clip.name.Contains("SndVO") && source.clip.length > 1.0f)
			{
				return true;
			}
		}
		return false;
	}
	
	public float PlaySoundFromResources(string path, SoundType type, float volumeMultiplier = 1, float pitch = 1, float pan = 0)
	{
		AudioClip clip = Resources.Load(path, typeof(AudioClip)) as AudioClip;
		if (clip == null)
		{
			Debug.LogError("Could not find sound at path " + path);
			return 0;
		}

		if (clip)
		{
			if (type == SoundType.GUISounds)
			{
				PlaySoundNoSource(clip, GetGuiSoundVol() * volumeMultiplier, type, pitch, pan);
			}
			else if (!IsPlaying(clip))
			{
				PlaySoundNoSource(clip, GetSoundVol() * volumeMultiplier, type, pitch, pan);
			}
			StartCoroutine(UnloadSound(clip));

			return clip.length;
		}
		else
		{
			return 0;
		}
	}
	
	public AudioSource PlayLoopingSoundFromResources(string path, SoundType type)
	{
		AudioClip clip = Resources.Load(path, typeof(AudioClip)) as AudioClip;
		if (clip == null)
		{
			Debug.LogError("Could not find looping sound at path " + path);
			return null;			
		}
		
		if (type == SoundType.GUISounds)
		{
			return PlaySoundLoopingNoSource(clip, type, false);			
		}
		else
		{
			return PlaySoundLoopingNoSource(clip, type, false);	
		}
	}
	
	IEnumerator UnloadSound(AudioClip clipToUnload)
	{
		yield return new WaitForSeconds(clipToUnload.length*1.5f);
	} 
}
