/*
 * An oil lamp lit with a match from the player's inventory. Lighting plays sounds, fires onLight,
 * starts the flame and ramps the light up over about a second, after which Update makes it
 * flicker. LightAll is a dev-console command that skips the match check.
 */
using DevConsole;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class OilLamp : MonoBehaviour, IInteractable {

    private PlayerController player;
    /// <summary>
    /// Set before the ramp starts, so CanInteract turns false at once and the lamp cannot be lit
    /// twice.
    /// </summary>
    private bool lit;
    private bool flickering;

    private Light light;
    private ParticleSystem flame;
    private AudioSource audioSource;
    public AudioClip lightSFX;

    public bool depleteMatches;
    public UnityEvent onLight;

    string IInteractable.Prompt {
        get {
            return "Light";
        }
    }

    bool IInteractable.CanInteract {
        get {
            return !lit;
        }
    }

    private void Awake() {
        player = FindObjectOfType<PlayerController>();
        light = GetComponentInChildren<Light>();
        flame = GetComponentInChildren<ParticleSystem>();
        audioSource = GetComponent<AudioSource>();
    }

    private void Update() {
        if (flickering) {
            // Perlin noise in roughly 0 to 1 on top of the 1.5 base; offsetting its input by the
            // lamp's x and z gives lamps in different spots different flicker.
            light.intensity = 1.5f + Mathf.PerlinNoise(Time.timeSinceLevelLoad * 10.0f + transform.position.x + transform.position.z, 0.1f);
        }
    }
    public void Interact() {
        if (player.HasItem(GeneralPickup.PickupType.Match)) {
            lit = true;
            // Only lamps with depleteMatches use up the match; others leave it in the inventory.
            if (depleteMatches) {
                player.Discard(GeneralPickup.PickupType.Match);
                Manager.GetInstance<DialogueManager>().TalkPlayer(new string[] { "Damnit, that was my last match." });
                Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
            }
            StartCoroutine(Light());
        }
        else {
            Manager.GetInstance<DialogueManager>().TalkPlayer(new string[] { "I don't have anything to light it with." });
            Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
        }
    }

    [Binding("LightAll")]
    public void LightAll() {
        lit = true;
        StartCoroutine(Light());
    }

    private IEnumerator Light() {
        audioSource.PlayOneShot(lightSFX);
        audioSource.Play();
        onLight.Invoke();
        flame.Play();
        float t = 0.0f;
        while (t <= 1.0f) {
            t += Time.deltaTime;
            light.intensity = t * 1.5f;
            yield return null;
        }
        flickering = true;
    }
}
