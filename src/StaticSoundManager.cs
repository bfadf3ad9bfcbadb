/*
 * Keeps one music player alive across scene loads as a static singleton. A later copy replaces the
 * existing player when destroyInstance is set. Otherwise it is destroyed, first handing its
 * playlist to the existing player when overrideLoop is set. Tracks in musicLoop play in order and
 * wrap around, and Update moves on when a started track ends by itself.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StaticSoundManager : MonoBehaviour
{
    public bool overrideLoop;
    public bool destroyInstance;
    public bool playOnAwake = true;
    [Space]
    public AudioClip[] musicLoop = new AudioClip[] { };
    public bool stopSound;

    private int currentSoundIndex;
    private bool playing;

    private static StaticSoundManager instance = null;
    public static StaticSoundManager Instance
    {
        get { return instance; }
    }

    [HideInInspector]
    public AudioSource Audio { get; set; }

    void Awake()
    {
        // destroyInstance removes the previous player and lets this one take over. Such a player
        // is also not kept across loads.
        if (instance != null && destroyInstance)
        {
            Destroy(instance.gameObject);
            instance = null;
        }

        if (instance != null && instance != this)
        {
            // The existing player adopts this playlist and restarts from index 0 on its next
            // PlayCurrent; the clip now playing is not changed here.
            if (overrideLoop)
            {
                StaticSoundManager.Instance.musicLoop = musicLoop;
                StaticSoundManager.Instance.playOnAwake = playOnAwake;
                StaticSoundManager.Instance.Reset();
            }
            Destroy(gameObject);
            return;
        }

        instance = this;

        if (!destroyInstance)
        {
            DontDestroyOnLoad(gameObject);
        }

        if (StaticSoundManager.Instance && Audio && Audio.clip)
        {
            if (stopSound)
            {
                Stop();
            }
            else
            {
                Play();
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        Audio = GetComponent<AudioSource>();
        Audio.bypassReverbZones  = Audio.bypassListenerEffects = Audio.bypassEffects = Audio.loop = true;
        
        // With neither a preassigned clip nor a playlist, there is nothing to play, so nothing
        // starts.
        if(Audio.clip == null && musicLoop.Length == 0)
        {
            return;
        }

        if (playOnAwake && !stopSound)
        {
            PlayCurrent();
        }
    }

    public void Reset()
    {
        currentSoundIndex = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Advances to the next track only after playback that was started stops by itself while a
        // clip is still assigned; Pause and Stop hold it.
        if (playing && !Audio.isPlaying && Audio.clip != null)
        {
            PlayNext();
        }
    }

    public void PlayCurrent()
    {
        if (currentSoundIndex != -1)
        {
            // With an empty list the preassigned clip plays.
            if (musicLoop.Length > 0)
            {
                Audio.clip = musicLoop[currentSoundIndex];
            }
            Play();
        }
    }

    public void PlayNext()
    {
        // Wraps around, so with 3 tracks index 2 goes to 0. With an empty list the index becomes
        // -1, which makes PlayCurrent do nothing.
        currentSoundIndex = musicLoop.Length > 0 ? (currentSoundIndex + 1) % musicLoop.Length : -1;
        PlayCurrent();
    }

    public void Stop()
    {
        // Clearing playing stops Update from treating this halt as a track that ended by itself.
        playing = false;
        Audio.Stop();
    }

    public void Pause()
    {
        playing = false;
        Audio.Pause();
    }

    public void Play()
    {
        playing = true;
        Audio.Play();
    }
}
