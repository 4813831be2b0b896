/*
 * A rotating pedestal with four positions. Each turn advances state from 1 to 4 and back to 1,
 * plays a sound and animates the roller a quarter turn. IsInValidConfiguration reports whether the
 * current position is one of the ticked passing positions.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class JudgementPedestal : MonoBehaviour, IInteractable
{
    public int state = 1;

    public Transform roller;

    [Header("Passing Conditions")]
    public bool passOn1;
    public bool passOn2;
    public bool passOn3;
    public bool passOn4;

    public UnityEvent onTurn;

    public AudioClipCollectionObject turnSFX;
    private AudioSource audioSource;

    private bool isTurning;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    string IInteractable.Prompt => "Turn";
    bool   IInteractable.CanInteract => !isTurning;

    public bool IsInValidConfiguration()
    {
        return (passOn1 && state == 1) || (passOn2 && state == 2) || (passOn3 && state == 3) || (passOn4 && state == 4);
    }

    void IInteractable.Interact()
    {
        state++;

        if(state > 4)
        {
            state = 1;
        }

        onTurn.Invoke();

        audioSource.PlayOneShot(turnSFX.Get(), 2);
        StartCoroutine(TurnRoller());
    }

    private IEnumerator TurnRoller()
    {
        isTurning = true;
        float t = 0;

        while (t <= 1)
        {
            t += Time.deltaTime;
            // Example: moving to state 3 turns the roller from 90 to 180 degrees. Wrapping to 1
            // goes from -90 to 0, which equals 270 to 360, so the motion stays continuous.
            roller.transform.localEulerAngles = new Vector3(0, (state - 2) * 90 + t * 90);

            yield return null;
        }

        isTurning = false;
    }
}
