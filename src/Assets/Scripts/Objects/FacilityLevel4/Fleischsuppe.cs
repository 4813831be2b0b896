/*
 * A soup that can be tasted once. Tasting plays an eating sound and asks the BirthdayPatient
 * whether the soup is seasoned; if so, it records that in ProgressionManager and saves. Two
 * seconds later it transitions the player to the backyard scene object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fleischsuppe : MonoBehaviour, IInteractable {

    private bool tasted;

    public AudioClip eatSFX;
    public SceneTransitionObject toBackyard;
    public BirthdayPatient birthdayPatient;

    string IInteractable.Prompt {
        get {
            return "Experience the Fleischsuppe";
        }
    }

    bool IInteractable.CanInteract {
        get {
            return !tasted;
        }
    }

    void IInteractable.Interact() {
        tasted = true;
        Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(eatSFX, 1.5f);
        if (birthdayPatient.IsSoupSeasoned()) {
            ProgressionManager.soupWasSeasoned = true;
            ProgressionManager.Save();
            Debug.Log("Good soup!");
        }
        // The delay runs on this component, so the transition is lost if its GameObject is
        // deactivated or destroyed within those 2 seconds.
        StartCoroutine(PassOut());
    }

    private IEnumerator PassOut() {
        yield return new WaitForSeconds(2.0f);
        MapManager.Transition(toBackyard, 0.5f);
    }
}
