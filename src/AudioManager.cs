/*
 * Plays random music clips back to back and short effects on a separate source, all gated by the
 * sound flag. Start restores that flag from the saved "Muted" preference, Update restarts music
 * whenever it stops, and Switch flips the flag and saves it.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public AudioSource soundSource;
    public AudioSource musicSource;

    public AudioClip[] ballClips;
    public AudioClip buttonPress;
    public AudioClip explosion;
    bool sound;
    static AudioManager instance;

    public AudioClip[] soundClips;

    // Use this for initialization
    void Start ()
    {
        // Survives scene loads so music keeps playing between scenes.
        // A reloaded scene's copy replaces the kept one.
        if (instance != null)
        {
            Destroy(instance.gameObject);
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        // GetInt returns 0 for a key that was never saved, so a first run starts unmuted.
        if (PlayerPrefs.GetInt("Muted") == 1)
        {
            sound = false;
            musicSource.Stop();
        }
        else
        {
            sound = true;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (!musicSource.isPlaying && sound)
        {
            musicSource.clip = soundClips[Random.Range(0, soundClips.Length)];
            musicSource.Play();
        }

    }

    public void PlayCrash()
    {
        // Skipped while the effects source is busy so crashes don't cut each other off; each hit
        // gets a random pitch and volume.
        if (!soundSource.isPlaying && sound)
        {
            soundSource.clip = ballClips[Random.Range(0, ballClips.Length)];
            soundSource.pitch = Random.Range(0.75f, 1.15f);
            soundSource.volume = Random.Range(0.35f, 0.65f);
            soundSource.Play();
        }
    }

    public void PlayButtonPress()
    {
        if (sound)
        {
            // Unlike PlayCrash, button and explosion sounds replace whatever the effects source is
            // playing.
            soundSource.clip = buttonPress;
            soundSource.volume = Random.Range(0.25f, 0.4f);
            soundSource.Play();
        }
    }

    public void PlayExplosion()
    {
        if (sound)
        {
            soundSource.clip = explosion;
            soundSource.volume = Random.Range(0.5f, 0.75f);
            soundSource.Play();
        }
    }

    public void Switch()
    {
        // Unmuting starts no music here; Update picks a clip on the next frame because the source
        // is stopped.
        sound = !sound;

        if (sound)
        {
            PlayerPrefs.SetInt("Muted", 0);
        }
        else
        {
            PlayerPrefs.SetInt("Muted", 1);
            musicSource.Stop();
        }
    }

}
