/*
 * A door that stays locked until the player holds the required keycard, and that plays an alarm
 * whenever it is opened with that card.
 */
using DevConsole;
using UnityEngine;

public class SecurityDoor : Door {

    public Keycard.KeycardType requiredCard = Keycard.KeycardType.Yellow;
    public AudioClip alarm;

    public override string Prompt {
        get {
            // Reading the prompt refreshes the base locked flag from the keycard state.
            locked = !ProgressionManager.HasKeycard(requiredCard);
            if (!locked) {
                if (doorState == State.Closed) {
                    return "Open";
                }
                else if (doorState == State.Open) {
                    return "Close";
                }
                else {
                    // Empty while the door is in any state other than Closed or Open.
                    return string.Empty;
                }
            }
            else {
                // A locked door still offers Open until the first attempt sets hasBeenTested.
                if (!hasBeenTested) {
                    return "Open";
                }
                else {
                    if (customLockedMessage == string.Empty) {
                        return "Locked";
                    }
                    else {
                        return customLockedMessage;
                    }
                }
            }
        }
    }

    public override void Interact() {
        if (doorState == State.Closed && ProgressionManager.HasKeycard(requiredCard)) {
            audioSource.PlayOneShot(alarm, 0.6f);
        }
        UseDoor(playerController.transform.position);
        hasBeenTested = true;
    }
}
