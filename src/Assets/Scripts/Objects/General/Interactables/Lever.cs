/*
 * A lever that toggles isOn and fires onTrigger as soon as it is pulled. Update then swings the
 * handle, the first child, between -45 and 45 degrees over the one-second switchTimer, shaped by
 * smoothingCurve.
 */
using UnityEngine;
using UnityEngine.Events;

public class Lever : MonoBehaviour, IInteractable {

    public bool retriggerable;
    [HideInInspector] public bool isOn;
    public AnimationCurve smoothingCurve;

    private Timer switchTimer = new Timer(1.0f);
    public string prompt = "Pull";
    private bool isSwitching;
    
    private Transform leverTransform;
    private AudioSource audioSource;

    public UnityEvent onTrigger;

    string IInteractable.Prompt {
        get {
            return prompt;
        }
    }

    bool IInteractable.CanInteract {
        get {
            // Equivalent to !isSwitching && (retriggerable || !isOn): a one-shot lever accepts a
            // single pull, while a retriggerable one accepts any pull once the swing ends.
            return !isSwitching && ((retriggerable) || (!retriggerable && !isOn));
        }
    }

    private void Start() {
        leverTransform = transform.GetChild(0);
        audioSource = GetComponent<AudioSource>();
    }

    private void Update() {
        if (isSwitching) {
            if (isOn) {
                leverTransform.localEulerAngles = new Vector3(Mathf.Lerp(-45.0f, 45.0f, smoothingCurve.Evaluate(switchTimer.GetElapsedTimeNormalized())), 0.0f, 0.0f);
            }
            else {
                leverTransform.localEulerAngles = new Vector3(Mathf.Lerp(45.0f, -45.0f, smoothingCurve.Evaluate(switchTimer.GetElapsedTimeNormalized())), 0.0f, 0.0f);
            }
            if (switchTimer.HasTimerRunOut()) {
                isSwitching = false;
                // The timer is reset only when a swing finishes, ready for the next pull.
                switchTimer.Reset();
            }
        }
    }

    void IInteractable.Interact() {
        isOn = !isOn;
        isSwitching = true;
        audioSource.Play();
        onTrigger.Invoke();
    }
}
