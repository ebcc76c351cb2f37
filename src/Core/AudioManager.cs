using UnityEngine;

/// <summary>
/// Background music volume and sound effects; the kept services object carries it.
/// </summary>
public class AudioManager : MonoBehaviour
{
	public static AudioManager instance;

	public float bgmVolume { get; private set; } = 1f;

	/// <summary>
	/// The last clip played, for whoever needs to know what was heard.
	/// </summary>
	public AudioClip lastSoundEffect { get; private set; }

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void SetBackgroundMusicVolume(float volume)
	{
		bgmVolume = Mathf.Clamp01(volume);
		Debug.Log("Audio: background music volume " + bgmVolume);
	}

	public void PlaySoundEffect(AudioClip clip)
	{
		if (clip == null)
		{
			LogIt.Warn(this, "PlaySoundEffect got no clip");
			return;
		}
		lastSoundEffect = clip;
		Debug.Log("Audio: sound effect " + clip.name);
	}
}
