/*
 * A one-use switch that toggles a generator on or off. A coroutine swings the lever over about a
 * second, then recolours the light and sets the light's material to targetLightMaterial.
 * CanInteract is false after the first use.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Generator : MonoBehaviour, IInteractable {
	public bool isOn = true;
	public bool hasBeenToggled = false;

	public Transform lever;
	public AnimationCurve leverInterpolation;

	public Light light;
	public MeshRenderer lightRenderer;
	public Material targetLightMaterial;

	public AudioClip shutdownSFX;

	AudioSource audioSource;

	public UnityEvent OnInteract;

	public string prompt;
	string IInteractable.Prompt => prompt;
	bool IInteractable.CanInteract => !hasBeenToggled;

    private void Start()
    {
		audioSource = GetComponent<AudioSource>();
    }

    void IInteractable.Interact() {
		hasBeenToggled = true;

		OnInteract.Invoke();

		// The coroutine is chosen from isOn before the flag flips, so a running generator gets the
		// shutdown.
		StartCoroutine(isOn ? InternalShutDown() : InternalTurnOn());

		isOn = !isOn;
	}

	IEnumerator InternalShutDown() {
		audioSource.Stop();
		audioSource.PlayOneShot(shutdownSFX);

		float t = 0;

		// t grows by frame time, so the loop runs about one second and samples the curve over 0 to
		// 1.
		while (t <= 1) {
			t += Time.deltaTime;
			lever.localRotation = Quaternion.Lerp(Quaternion.Euler(-45, 0, 0), Quaternion.Euler(45, 0, 0), leverInterpolation.Evaluate(t));

			yield return null;
		}

		light.color = Color.red;
		lightRenderer.sharedMaterial = targetLightMaterial;
	}
	IEnumerator InternalTurnOn() {
		audioSource.Play();
		audioSource.PlayOneShot(shutdownSFX);

		float t = 0;

		while (t <= 1) {
			t += Time.deltaTime;
			lever.localRotation = Quaternion.Lerp(Quaternion.Euler(45, 0, 0), Quaternion.Euler(-45, 0, 0), leverInterpolation.Evaluate(t));
			// The looping source's pitch ramps with t, speeding up to normal pitch as the lever
			// moves.
			audioSource.pitch = t;

			yield return null;
		}

		light.color = Color.green;
		lightRenderer.sharedMaterial = targetLightMaterial;
	}
}
