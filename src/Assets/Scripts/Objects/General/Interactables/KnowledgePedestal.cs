/*
 * A pedestal that takes up to five newspapers, turning its display 60 degrees per remaining slot
 * and opening a drawer to show the keycard once all are in. Start rebuilds the display angle and
 * the drawer from ProgressionManager.newspapersInserted, so the state carries across loads. Until
 * the pedestal is unlocked, Interact only triggers dialogue. After that it inserts a newspaper
 * when more have been obtained than inserted and starts the Turn coroutine. The state field blocks
 * interaction while Turn runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KnowledgePedestal : MonoBehaviour, IInteractable {

    public enum States {
        Idling,
        Turning,
        OpeningDrawer
    }

    [Header("Visuals")]
    public Transform display;
    public Transform drawer;
    public GameObject keycard;

    [Header("SFX")]
    public AudioClipCollectionObject turnSFX;
    public AudioClipCollectionObject insertSFX;
    public AudioClip unlockSFX;
    private AudioSource audioSource;

    public int itemsLeft = 5;
    /// <summary>
    /// Idling allows interaction; Turning and OpeningDrawer block it, and OpeningDrawer is never
    /// left.
    /// </summary>
    public States state;

    string IInteractable.Prompt {
        get {
            if (ProgressionManager.pedestalUnlocked) {
                return "Insert Item of Knowledge";
            }
            else {
                return "What's this?";
            }
        }
    }

    bool IInteractable.CanInteract {
        get {
            return state == States.Idling && itemsLeft > 0;
        }
    }

    private void Awake() {
        audioSource = GetComponent<AudioSource>();
    }

    private void Start() {
        // Clamped so extra inserted newspapers never give a negative count; for example, 2
        // inserted gives 3 left and a display yaw of 180 degrees.
        itemsLeft = Mathf.Max(5 - ProgressionManager.newspapersInserted, 0);
        display.localEulerAngles = new Vector3(0.0f, itemsLeft * 60.0f, 0.0f);
        keycard?.SetActive(false);
        if (itemsLeft <= 0) {
            drawer.localPosition = new Vector3(0.0f, drawer.localPosition.y, 1.5f);
            keycard?.SetActive(true);
        }
    }
    
    void IInteractable.Interact() {
        if (!ProgressionManager.pedestalUnlocked) {
            Manager.GetInstance<DialogueManager>().TalkPlayer(new string[] { "A weird pedestal.",
                                                                             "It has some kind of mail slot on it.",
                                                                             "Maybe that Dokhu guy knows something about it."});
            Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
        }
        else {
            if (ProgressionManager.GetNumObtainedNewspapers() > ProgressionManager.newspapersInserted) {
                audioSource.PlayOneShot(insertSFX.Get());
                ProgressionManager.InsertNewspaper();
                // Turn runs up to its first yield before the decrement below and checks itemsLeft
                // only after the rotation, so it sees the new value; with 1 item left it turns
                // from 60 to 0 degrees and then opens the drawer.
                StartCoroutine(Turn(itemsLeft, itemsLeft - 1));
                itemsLeft--;
            }
            else {
                Manager.GetInstance<DialogueManager>().TalkPlayer(new string[] { "I don't have anything to insert." });
                Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
            }
        }
    }

    private IEnumerator Turn(int from, int to) {
        state = States.Turning;
        audioSource.PlayOneShot(turnSFX.Get());
        float fromAngle = from * 60.0f;
        float toAngle = to * 60.0f;
        float t = 0.0f;
        while (t <= 1.0f) {
            t += Time.deltaTime;
            display.localEulerAngles = new Vector3(0.0f, Mathf.Lerp(fromAngle, toAngle, t), 0.0f);
            yield return null;
        }
        state = States.Idling;
        if (itemsLeft <= 0) {
            state = States.OpeningDrawer;
            audioSource.PlayOneShot(turnSFX.Get());
            audioSource.PlayOneShot(unlockSFX);
            keycard?.SetActive(true);
            t = 0.0f;
            while (t <= 1.0f) {
                t += Time.deltaTime;
                // Slides the drawer out to z = 1.5 over about one second, the same open position
                // Start uses.
                drawer.localPosition = new Vector3(0.0f, drawer.localPosition.y, t * 1.5f);
                yield return null;
            }
        }
    }
}
