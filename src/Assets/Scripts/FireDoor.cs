/*
 * A door that registers itself with the InteractionManager while the player is within its child
 * RangeDetector's range, and unregisters when the player leaves. Interacting only prints a
 * message.
 */
using UnityEngine;

public class FireDoor : MonoBehaviour, IInteractable
{
    private RangeDetector rangeDetector;
    private PlayerController player;

    string IInteractable.Prompt => "Open";
    bool IInteractable.CanInteract => true;

    private void Start()
    {
        player = FindObjectOfType<PlayerController>();

        rangeDetector = GetComponentInChildren<RangeDetector>();
        // The detector is aimed at the player here, so the child needs no target set beforehand.
        rangeDetector.target = player.transform;
        rangeDetector.RegisterOnEnterRange(OnEnterRange);
        rangeDetector.RegisterOnLeaveRange(OnExitRange);
    }

    private void OnEnterRange() {
        Manager.GetInstance<InteractionManager>().Register(this, "Open", 0);
    }

    private void OnExitRange() {
        Manager.GetInstance<InteractionManager>().Unregister(this);
    }
    void IInteractable.Interact() {
        print("Opening");
    }

}
