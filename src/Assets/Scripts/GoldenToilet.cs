/*
 * A collectible that removes itself on load if ProgressionManager already has its type. Collecting
 * it hides the object, stops its particles and idle sound, plays the pickup sound and records the
 * type.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class GoldenToilet : MonoBehaviour, IInteractable {
	/// <summary>
	/// Bit flags, so the collected set can be held in one combined value.
	/// </summary>
	[Flags]
	public enum GoldenToiletType {
		First = 1 << 0,
		Second = 1 << 1,
		Third = 1 << 2,
	}

	public GoldenToiletType type = GoldenToiletType.First;

	private bool canInteract = true;

	public UnityEvent onPickUp;

	private MeshRenderer renderer;
	private ParticleSystem particleSystem;
	private AudioSource audioSource;

	public AudioClip pickUpSFX;

	public string Prompt => "Collect Golden Toilet";
	public bool CanInteract => canInteract;

	private void Awake() {
		renderer = GetComponent<MeshRenderer>();
		particleSystem = GetComponent<ParticleSystem>();
		audioSource = GetComponent<AudioSource>();
	}

    void Start()
    {
		// Destroy if we already picked this up previously
        if(ProgressionManager.HasGoldenToilet(type)) {
			Destroy(gameObject);
		}
    }

    public void Interact() {
		// The object is not destroyed, so its AudioSource can finish the pickup sound, and
		// canInteract blocks a second collection.
		canInteract = false;
		renderer.enabled = false;

		particleSystem.Stop();

		audioSource.Stop();
		audioSource.PlayOneShot(pickUpSFX);

		ProgressionManager.ObtainGoldenToilet(type);
		onPickUp.Invoke();
	}
}
