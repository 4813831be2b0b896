/*
 * A key pickup that hides itself and sets obtained instead of being destroyed, so a Door holding
 * it as requiredKey can still read obtained.
 */
using UnityEngine;
using UnityEngine.Events;

public class Key : MonoBehaviour, IInteractable {
	public string keyName;
	[HideInInspector] public bool obtained = false;

	public UnityEvent onPickUp;

	private PlayerController player;

	string IInteractable.Prompt => $"Take {keyName}";
	bool IInteractable.CanInteract => true;

	private void Awake() {
		player = FindObjectOfType<PlayerController>();
	}

	void IInteractable.Interact() {
		onPickUp.Invoke();

		GetComponent<MeshRenderer>().enabled = false;
		GetComponent<Collider>().enabled = false;

		// The particle system is optional and is stopped only if it is present.
		if(TryGetComponent(out ParticleSystem p))
		{
			p.Stop();
		}

		player.PickUpSFX();
		obtained = true;
	}
}
