/*
 * When the player enters, loads the loophole map with a half-second fade, records loophole use,
 * moves the player into the loophole, ramps its screen effect and plays a global sound.
 */
using System.Collections;
using UnityEngine;

public class LoopholeTrigger : Trigger
{
    private PlayerController player;
    public Transform loopholePosition;
    public AudioClip sfx;
    private void Start()
    {
        player = FindObjectOfType<PlayerController>();
    }
    public override bool OnTrigger()
    {
        MapManager.Load("LoopholeMap", fade: true, 0.5f);
        ProgressionManager.UseLoophole();
        player.UseLoophole(loopholePosition);
        StartCoroutine(VFX());
        Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(sfx);
        return true;
    }
    private IEnumerator VFX()
    {
        player.loopholeVFX.enabled = true;
        float t = 0f;
        while (t <= 1f)
        {
            // At half speed, intensity climbs from 0 to just past 1 in about two seconds.
            t += Time.deltaTime * 0.5f;
            player.loopholeVFX.intensity = t;
            yield return null;
        }
    }
}
