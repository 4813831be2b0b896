/*
 * A spice jar that the player takes on interaction. Taking it adds its type to a static list
 * shared by every pickup and destroys the jar. The prompt uses GetNameFromType, which wraps each
 * spice name in a rich-text color tag.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpicePickup : MonoBehaviour, IInteractable {

    public enum SpiceType {
        Pepper, Chili, Nutmeg, Rosemary, Garlic, Paprika
    }

    /// <summary>
    /// Static, so it outlives scenes; each pickup clears it in its own Start, which resets the
    /// collection when a scene with pickups loads.
    /// </summary>
    public static List<SpiceType> collectedSpices = new List<SpiceType>();

    public string prompt;
    public SpiceType spiceType;
    public AudioClip pickupSFX;

    string IInteractable.Prompt {
        get {
            return "Take " + GetNameFromType(spiceType);
        }
    }

    bool IInteractable.CanInteract {
        get {
            return true;
        }
    }

    private void Start() {
        collectedSpices.Clear();
    }

    void IInteractable.Interact() {
        collectedSpices.Add(spiceType);
        Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(pickupSFX, 1.0f);
        Destroy(gameObject);
    }

    public static string GetNameFromType(SpiceType type) {
        switch (type) {
            case SpiceType.Pepper:
                return "<color=#B18B81>Pepper</color>";
            case SpiceType.Chili:
                return "<color=#D94026>Chili Powder</color>";
            case SpiceType.Nutmeg:
                return "<color=#C2856B>Ground Nutmeg</color>";
            case SpiceType.Rosemary:
                return "<color=#ADC841>Rosemary</color>";
            case SpiceType.Garlic:
                return "<color=#EDC659>Garlic Powder</color>";
            case SpiceType.Paprika:
                return "<color=#EE411C>Paprika Powder</color>";
        }
        // Reached only for values outside the six named types.
        return "Suspicious Spice";
    }
}
