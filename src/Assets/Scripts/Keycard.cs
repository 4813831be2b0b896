/*
 * A keycard pickup tracked in ProgressionManager. It is removed on load if already owned. Taking
 * it records the type, plays the pickup sound and destroys the object.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class Keycard : MonoBehaviour, IInteractable {
	/// <summary>
	/// One bit per colour, so the owned keycards can combine into a single flags value.
	/// </summary>
	[Flags]
	public enum KeycardType {
		Yellow = 1 << 0,
		Green = 1 << 1,
		Red = 1 << 2,
		Blue = 1 << 3,
		Purple = 1 << 4,
		Turquoise = 1 << 5,
	}

	public KeycardType keycardType = KeycardType.Yellow;

	public string prompt;

	public UnityEvent onPickUp;

	private PlayerController player;

	string IInteractable.Prompt => prompt;
	bool IInteractable.CanInteract => true;

	private void Start() {
		player = FindObjectOfType<PlayerController>();

		if(ProgressionManager.HasKeycard(keycardType))
		{
			Destroy(gameObject);
		}
	}

	void IInteractable.Interact() {
		onPickUp.Invoke();
		ProgressionManager.ObtainKeycard(keycardType);
		player.PickUpSFX();
		Destroy(gameObject);
	}
}
