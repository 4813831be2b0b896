/*
 * A locker where the player changes clothes once. The interaction plays the locker sound, sets
 * Wolfram's playerHasChanged and triggers the first meeting. It then freezes player movement until
 * the sound ends and opens the changing-room exit doors.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Locker : MonoBehaviour, IInteractable {

    public Wolfram wolfram;
    private AudioSource audioSource;
    private PlayerController player;

    string IInteractable.Prompt {
        get {
            return "Undress";
        }
    }
    bool IInteractable.CanInteract {
        get {
            return !wolfram.playerHasChanged;
        }
    }

    private void Awake() {
        audioSource = GetComponent<AudioSource>();
        player = FindObjectOfType<PlayerController>();
    }
    void IInteractable.Interact() {
        audioSource.Play();
        wolfram.playerHasChanged = true;
        wolfram.TriggerFirstMeeting();
        StartCoroutine(Change());
    }

    private IEnumerator Change() {
        player.canMove = false;
        // Polls each frame, so the movement lock lasts exactly as long as the clip plays.
        while (audioSource.isPlaying) {
            yield return null;
        }
        player.canMove = true;
        wolfram.OpenChanginRoomExitDoors();
    }
}
