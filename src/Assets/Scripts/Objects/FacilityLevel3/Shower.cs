/*
 * Runs a shower that plays looping water audio and fades a water mesh in and out. An interaction
 * starts a run of 4 seconds when the shower works, or 0.2 seconds when it does not, and fires the
 * matching UnityEvent. ActivateShower resets the timer and starts the fade-in coroutine. Update
 * watches the timer and swaps in the fade-out coroutine once it runs out. Both coroutines set the
 * audio volume and the _WaterIntensity shader value together, so the sound and the visuals stay
 * matched.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Shower : MonoBehaviour, IInteractable {

    public AudioSource audioSource;
    public GameObject water;
    public MeshRenderer waterRenderer;

    public string prompt = "Take a shower";
    public bool isInteractable = true;
    public bool isWorking = true;
    public bool isRunning;
    public UnityEvent onInteractWorking;
    public UnityEvent onInteractNotWorking;
    /// <summary>
    /// Replaced with a fresh Timer on every activation, so the run length comes from the most
    /// recent ActivateShower call.
    /// </summary>
    private Timer runningTimer = new Timer(4.0f);

    string IInteractable.Prompt {
        get {
            return prompt;
        }
    }

    bool IInteractable.CanInteract {
        get {
            // Blocks a new interaction during a run; isRunning is cleared only by Update when the
            // timer ends.
            return !isRunning && isInteractable;
        }
    }

    public Transform navmeshTarget;

    private void Update() {
        if (isRunning && runningTimer.HasTimerRunOut()) {
            // Stopping the fade-in first keeps the two coroutines from writing the volume in the
            // same frame.
            StopAllCoroutines();
            StartCoroutine(DeactivateWater());
            isRunning = false; 
        }
    }

    void IInteractable.Interact() {
        if (isWorking) {
            ActivateShower(4.0f);
            onInteractWorking.Invoke();
        }
        else {
            ActivateShower(0.2f);
            onInteractNotWorking.Invoke();
        }
    }

    public void ActivateShower(float length = 4.0f) {
        isRunning = true;
        runningTimer = new Timer(length);
        audioSource.time = Random.Range(0.0f, audioSource.clip.length);
        audioSource.Play();
        // A restart during a fade-out cancels that fade-out, so its final Stop and
        // SetActive(false) cannot switch the water off right after reactivation.
        StopAllCoroutines();
        StartCoroutine(ActivateWater());
    }

    private IEnumerator ActivateWater() {
        water.SetActive(true);
        float currentVolume = audioSource.volume;
        float t = 0.0f;
        MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
        while (t <= 1.0f) {
            // Lerps from the volume captured at the start, so a fade-in that interrupts a fade-out
            // continues from the current loudness and takes about one second.
            audioSource.volume = Mathf.Lerp(currentVolume, 1.0f, t);
            waterRenderer.GetPropertyBlock(propBlock);
            propBlock.SetFloat("_WaterIntensity", audioSource.volume);
            waterRenderer.SetPropertyBlock(propBlock);
            t += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator DeactivateWater() {
        float currentVolume = audioSource.volume;
        float t = 0.0f;
        MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
        while (t <= 1.0f) {
            audioSource.volume = Mathf.Lerp(currentVolume, 0.0f, t);
            waterRenderer.GetPropertyBlock(propBlock);
            propBlock.SetFloat("_WaterIntensity", audioSource.volume);
            waterRenderer.SetPropertyBlock(propBlock);
            t += Time.deltaTime;
            yield return null;
        }
        audioSource.Stop();
        water.SetActive(false);
    }

    public void SetIsWorking(bool isWorking) {
        this.isWorking = isWorking;
    }
}
