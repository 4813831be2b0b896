/*
 * Keeps two audio sources each for music and ambience and crossfades between them. A play call
 * loads the new clip into whichever source is not current, starts it and flips the mode. Every
 * frame, MUpdate then moves the current source's volume toward 1 and the other's toward 0, or both
 * toward 0 for None. Stop calls only change the mode, so the sources fade to silence but keep
 * playing. One-shot sounds go through a separate global source.
 */
using System.Collections;
using UnityEngine;

public class AmbienceManager : Manager
{
    public enum MusicMode
    {
        SourceA,
        SourceB,
        None
    }
    public AudioSource globalSFXSource;
    [Header("Ambience")]
    public AudioSource ambienceSourceA;
    public AudioSource ambienceSourceB;
    /// <summary>
    /// Records which ambience source is current; ambience shares the MusicMode enum with music.
    /// </summary>
    public MusicMode ambienceMode;
    [Header("Music")]
    public AudioSource musicSourceA;
    public AudioSource musicSourceB;
    public MusicMode musicMode;
    /// <summary>
    /// Music volume change per second; ambience always changes at 1 per second.
    /// </summary>
    private float musicFadeSpeed = 1f;
    protected override void MStart()
    {
        // At start, the listener's master volume fades from 0 to 1 over about a second.
        StartCoroutine(FadeInVolume());
    }
    protected override void MUpdate()
    {
        // Does nothing at all if any of the four sources is unassigned.
        if (!(musicSourceA == null) && !(musicSourceB == null) && !(ambienceSourceA == null) && !(ambienceSourceB == null))
        {
            if (musicMode == MusicMode.SourceA)
            {
                // Example: with musicFadeSpeed 0.5, a source goes from 0 to 1 in about two
                // seconds.
                musicSourceA.volume = Mathf.MoveTowards(musicSourceA.volume, 1f, Time.deltaTime * musicFadeSpeed);
                musicSourceB.volume = Mathf.MoveTowards(musicSourceB.volume, 0f, Time.deltaTime * musicFadeSpeed);
            }
            else if (musicMode == MusicMode.SourceB)
            {
                musicSourceA.volume = Mathf.MoveTowards(musicSourceA.volume, 0f, Time.deltaTime * musicFadeSpeed);
                musicSourceB.volume = Mathf.MoveTowards(musicSourceB.volume, 1f, Time.deltaTime * musicFadeSpeed);
            }
            else
            {
                musicSourceA.volume = Mathf.MoveTowards(musicSourceA.volume, 0f, Time.deltaTime * musicFadeSpeed);
                musicSourceB.volume = Mathf.MoveTowards(musicSourceB.volume, 0f, Time.deltaTime * musicFadeSpeed);
            }
            if (ambienceMode == MusicMode.SourceA)
            {
                ambienceSourceA.volume = Mathf.MoveTowards(ambienceSourceA.volume, 1f, Time.deltaTime);
                ambienceSourceB.volume = Mathf.MoveTowards(ambienceSourceB.volume, 0f, Time.deltaTime);
            }
            else if (ambienceMode == MusicMode.SourceB)
            {
                ambienceSourceA.volume = Mathf.MoveTowards(ambienceSourceA.volume, 0f, Time.deltaTime);
                ambienceSourceB.volume = Mathf.MoveTowards(ambienceSourceB.volume, 1f, Time.deltaTime);
            }
            else
            {
                ambienceSourceA.volume = Mathf.MoveTowards(ambienceSourceA.volume, 0f, Time.deltaTime);
                ambienceSourceB.volume = Mathf.MoveTowards(ambienceSourceB.volume, 0f, Time.deltaTime);
            }
        }
    }
    public void PlayAmbience(AudioClip ambience)
    {
        // A request for the clip that is already current is ignored, so repeated calls don't
        // restart it.
        if ((ambienceMode == MusicMode.SourceA && ambienceSourceA.clip == ambience) || (ambienceMode == MusicMode.SourceB && ambienceSourceB.clip == ambience))
        {
            return;
        }
        // From None or SourceB the new clip loads into A; from A it goes to B.
        if (ambienceMode == MusicMode.SourceB || ambienceMode == MusicMode.None)
        {
            ambienceSourceA.clip = ambience;
            ambienceSourceA.Play();
            ambienceMode = MusicMode.SourceA;
        }
        else
        {
            ambienceSourceB.clip = ambience;
            ambienceSourceB.Play();
            ambienceMode = MusicMode.SourceB;
        }
    }

    public void StopAmbience()
    {
        // The sources are not stopped here; MUpdate fades both to zero.
        ambienceMode = MusicMode.None;
    }

    public void PlayMusic(AudioClip music, float fadeSpeed = 1f)
    {
        // This is set before the early return, so even a repeat call changes the speed of the fade
        // already under way.
        musicFadeSpeed = fadeSpeed;
        if ((musicMode == MusicMode.SourceA && musicSourceA.clip == music) || (musicMode == MusicMode.SourceB && musicSourceB.clip == music))
        {
            return;
        }
        if (musicMode == MusicMode.SourceB || musicMode == MusicMode.None)
        {
            musicSourceA.clip = music;
            musicSourceA.Play();
            musicMode = MusicMode.SourceA;
        }
        else
        {
            musicSourceB.clip = music;
            musicSourceB.Play();
            musicMode = MusicMode.SourceB;
        }
    }

    public void StopMusic()
    {
        musicMode = MusicMode.None;
    }

    public void PlayGlobalSFX(AudioClip sfx, float volume = 1f)
    {
        globalSFXSource.PlayOneShot(sfx, volume);
    }

    private IEnumerator FadeInVolume()
    {
        float t = 0f;
        while (t <= 1f)
        {
            AudioListener.volume = t;
            t += Time.deltaTime;
            yield return null;
        }
        // The loop exits with t just over 1 after setting a smaller value, so the volume is set to
        // exactly 1 here.
        AudioListener.volume = 1f;
    }
}
