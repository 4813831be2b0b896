/*
 * A trash can that gives the player one Trash item per interaction and fires onTakeTrash.
 */
using UnityEngine;
using UnityEngine.Events;

public class Trashcan : MonoBehaviour, IInteractable {

    public string prompt = "Take some Trash";
    public bool interactable = true;
    private PlayerController player;

    public UnityEvent onTakeTrash;

    string IInteractable.Prompt {
        get {
            return prompt;
        }
    }

    bool IInteractable.CanInteract {
        get {
            // Unavailable while the player already holds trash; player is found in Start, so this
            // relies on Start having run.
            return interactable && !player.HasItem(GeneralPickup.PickupType.Trash);
        }
    }

    private void Start() {
        player = FindObjectOfType<PlayerController>();
    }

    void IInteractable.Interact() {
        player.PickUp(GeneralPickup.PickupType.Trash);
        onTakeTrash.Invoke();
    }
}
