/*
 * A generic item pickup: interacting fires onPickUp, hands its pickupType to the player and then
 * destroys the object.
 */
using System;
using DevConsole;
using UnityEngine;
using UnityEngine.Events;

public class GeneralPickup : MonoBehaviour, IInteractable {
	public string prompt;

	/// <summary>
	/// Each type is its own bit, so several items can be combined in one value, as HasItem checks
	/// in Barrier.
	/// </summary>
	[Flags]
	public enum PickupType {
		Anesthetics = 1 << 0,
		GlassOfWater = 1 << 1,
		Crowbar = 1 << 2,
		Key = 1 << 3,
		Trash = 1 << 4,
		PocketWatch = 1 << 5,
		Gregory = 1 << 6,
		Match = 1 << 7,
	}
	public PickupType pickupType = PickupType.Anesthetics;

	public UnityEvent onPickUp;

	private PlayerController player;

	string IInteractable.Prompt => prompt;
	bool IInteractable.CanInteract => true;

	private void Start() {
		player = FindObjectOfType<PlayerController>();
	}

	void IInteractable.Interact() {
		onPickUp.Invoke();
		player.PickUp(pickupType);
		Destroy(gameObject);
	}
}
