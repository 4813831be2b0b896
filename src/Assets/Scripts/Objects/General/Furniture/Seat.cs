/*
 * A seat the player sits on through PlayerController.Sit, unless the seat is locked or the player
 * is already sitting or transitioning.
 */
using UnityEngine;

public class Seat : MonoBehaviour, IInteractable {

    public Transform sittingTransform;
    private PlayerController player;
    public bool locked;

    public string prompt;

    string IInteractable.Prompt {
        get {
            return prompt;
        }
    }

    bool IInteractable.CanInteract {
        get {
            return !locked && !player.IsSittingOrTransitioning();
        }
    }

    private void Start() {
        player = FindObjectOfType<PlayerController>();
    }

    void IInteractable.Interact() {
        player.Sit(this);
    }
}
