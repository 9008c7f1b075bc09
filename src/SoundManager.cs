using UnityEngine;

public class SoundManager : MonoBehaviour {
    #region PUBLIC MEMBERS

    /// <summary>
    /// The sound manager of the running level, set in Awake.
    /// </summary>
    public static SoundManager Instance;

    /// <summary>
    /// The game's clips, found by name.
    /// </summary>
    public AudioClip[] clips;

    private AudioSource musicSource;
    private AudioSource loopedSoundSource;

    #endregion PUBLIC MEMBERS

    private void Awake() {
        Instance = this;
        musicSource = gameObject.AddComponent<AudioSource>();
        loopedSoundSource = gameObject.AddComponent<AudioSource>();
    }

    #region PUBLIC METHODS

    /// <summary>
    /// Plays the clip as looping music at that volume.
    /// </summary>
    public void PlayMusic(string name, float volume) {
        AudioClip clip = FindClip(name);
        if(clip != null) {
            musicSource.clip = clip;
            musicSource.loop = true;
            musicSource.volume = volume;
            musicSource.Play();
        }
    }

    /// <summary>
    /// True while music plays.
    /// </summary>
    public bool GetMusicState() {
        return musicSource.isPlaying;
    }

    /// <summary>
    /// Stops the music.
    /// </summary>
    public void StopMusic() {
        musicSource.Stop();
    }

    /// <summary>
    /// Sets the music's pitch.
    /// </summary>
    public void UpdateMusicPitch(float pitch) {
        musicSource.pitch = pitch;
    }

    /// <summary>
    /// Plays the clip once on the target's AudioSource.
    /// </summary>
    public void PlaySound(string name, GameObject target) {
        AudioClip clip = FindClip(name);
        if(clip != null) {
            AudioSource source = target.GetComponent<AudioSource>();
            source.clip = clip;
            source.loop = false;
            source.Play();
        }
    }

    /// <summary>
    /// Stops the looped sound.
    /// </summary>
    public void StopLoopedSound() {
        loopedSoundSource.Stop();
    }

    #endregion PUBLIC METHODS

    #region PRIVATE METHODS

    private AudioClip FindClip(string name) {
        foreach(AudioClip clip in clips) {
            if(clip.name == name) {
                return clip;
            }
        }
        return null;
    }

    #endregion PRIVATE METHODS
}
