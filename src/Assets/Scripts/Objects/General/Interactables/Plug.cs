/*
 * A plug the player pulls out by interacting rapidly. Each pull adds 0.15 to progress, which
 * Update lets sink back toward 0 at 0.5 per second and shows as the plug's height. Reaching 1
 * starts Pop, which fires onPop, flies the plug upward and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Plug : MonoBehaviour, IInteractable {

    private float progress;
    private bool popped;
    private AudioSource audioSource;

    public Transform plug;
    public AudioClipCollectionObject pullSFX;
    public AudioClip popSFX;

    public UnityEvent onPop;

    string IInteractable.Prompt {
        get {
            return "Pull";
        }
    }

    bool IInteractable.CanInteract {
        get {
            return !popped;
        }
    }

    private void Start() {
        audioSource = GetComponent<AudioSource>();
    }

    private void Update() {
        if (!popped) {
            // Decay is applied before the check, so about seven quick pulls are needed: 7 × 0.15 =
            // 1.05, minus whatever drained in between.
            progress = Mathf.MoveTowards(progress, 0.0f, Time.deltaTime * 0.5f);
            plug.transform.localPosition = Vector3.up * progress;
            if (progress >= 1.0f) {
                // StartCoroutine runs Pop up to its first yield right away, which sets popped, so
                // this starts only once.
                StartCoroutine(Pop());
            }
        }
    }
    void IInteractable.Interact() {
        progress += 0.15f;
        plug.transform.eulerAngles = new Vector3(Random.Range(-5.0f, 5.0f), Random.Range(-5.0f, 5.0f), Random.Range(-5.0f, 5.0f));
        audioSource.PlayOneShot(pullSFX.Get());
    }

    private IEnumerator Pop() {
        popped = true;
        audioSource.PlayOneShot(popSFX, 2.0f);
        onPop.Invoke();
        float t = 0.0f;
        while (t <= 1.0f) {
            // from https://easings.net/#easeOutQuart
            plug.transform.localPosition = Vector3.Lerp(Vector3.up, Vector3.up * 7.0f, 1.0f - (1.0f - t) * (1.0f - t) * (1.0f - t) * (1.0f - t));
            t += Time.deltaTime;
            yield return null;
        }
        Destroy(plug.gameObject);
    }

    [DevConsole.Binding("WarpTo")]
    public void WarpTo() {
        // Dev-console command that places the player 5 units along negative x from the plug.
        FindObjectOfType<PlayerController>().Teleport(transform.position + Vector3.left * 5.0f);
    }
}
