/*
 * Can be pried only while the player holds the crowbar. Prying plays the attached sound, then
 * disables the collider and renderer, so the object stays in the scene but no longer blocks.
 */
using UnityEngine;

public class Barrier: MonoBehaviour, IInteractable {
	private PlayerController player;

	private void Start() {
		player = FindObjectOfType<PlayerController>();
	}

	string IInteractable.Prompt => "Pry Barrier";
	bool IInteractable.CanInteract => player.HasItem(GeneralPickup.PickupType.Crowbar);

	void IInteractable.Interact() {
		// Play breaking SFX
		GetComponent<AudioSource>().Play();

		// Disable barrier
		GetComponent<BoxCollider>().enabled = false;
		GetComponent<MeshRenderer>().enabled = false;
	}
}
