/*
 * A chain of guide markers. Begin fades in particles, audio and light. When the player comes
 * within 20 units of an active guide, the guide fades itself out, begins the next guide if one is
 * set, and fires onNext. End clears isActive, so each Begin yields one hand-off.
 */
using DevConsole;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class LoopholeGuide : MonoBehaviour {

    private ParticleSystem particles;
    private AudioSource audioSource;
    private Light light;
    private bool isActive;

    private PlayerController player;

    public LoopholeGuide next;
    public UnityEvent onNext;

    private void Start() {
        particles = GetComponentInChildren<ParticleSystem>();
        audioSource = GetComponent<AudioSource>();
        light = GetComponentInChildren<Light>();
        player = FindObjectOfType<PlayerController>();
    }

    private void Update() {
        // The distance check runs every frame, so a guide begun while the player already stands
        // within 20 units hands off on the next frame.
        if (isActive && Vector3.Distance(transform.position, player.transform.position) <= 20.0f) {
            End();
            if (next) {
                next.Begin();
            }
            onNext.Invoke();
        }
    }

    public void Begin() {
        StartCoroutine(InternalBegin());
        isActive = true;
    }

    private IEnumerator InternalBegin() {
        particles.Play();
        audioSource.Play();
        float t = 0.0f;
        while (t <= 1.0f) {
            audioSource.volume = t;
            light.intensity = t;
            // A half-speed step, so the fades take about two seconds, with volume and light
            // intensity going from 0 to 1.
            t += Time.deltaTime * 0.5f;
            yield return null;
        }
    }

    public void End() {
        StartCoroutine(InternalEnd());
        isActive = false;
    }

    private IEnumerator InternalEnd() {
        particles.Stop();
        float t = 0.0f;
        while (t <= 1.0f) {
            audioSource.volume = 1.0f - t;
            light.intensity = 1.0f - t;
            t += Time.deltaTime * 0.5f;
            yield return null;
        }
        audioSource.Stop();
    }
}
