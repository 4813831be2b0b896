/*
 * Crossfades to the assigned music clip whenever the player enters.
 */
using UnityEngine;

public class MusicTrigger : Trigger
{
    public AudioClip music;
    public override bool OnTrigger()
    {
        Manager.GetInstance<AmbienceManager>().PlayMusic(music);
        return true;
    }
}
