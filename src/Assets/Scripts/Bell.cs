using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Custom interactable that, when activated, will play audio and then fire an event.
/// </summary>
public class Bell : MonoBehaviour, IInteractable {
	public UnityEvent onRing;

	private bool rung;

	public string Prompt => "Ring Bell";
	public bool CanInteract => !rung;

	public void Interact() {
		// Set before the event fires so CanInteract is already false; rung is never cleared, so
		// the bell rings once.
		rung = true;
		GetComponent<AudioSource>().Play();
		onRing.Invoke();
	}
}
