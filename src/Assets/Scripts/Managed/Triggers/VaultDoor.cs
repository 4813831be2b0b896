/*
 * Slides the door upward over openingTime seconds while an opening sound and an alarm play.
 */
using System.Collections;
using UnityEngine;

public class VaultDoor : MonoBehaviour
{
    public float openingTime = 10f;

    public float openingHeight = 10f;

    private AudioSource audioSource;

    public AudioSource alarmAudioSource;

    public AudioClip openSFX;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void Open()
    {
        audioSource.PlayOneShot(openSFX);
        alarmAudioSource.Play();
        StartCoroutine(InternalOpen());
    }

    private IEnumerator InternalOpen()
    {
        float t = 0f;
        while (t <= 1f)
        {
            // With the defaults, the door rises 10 units over 10 seconds. The x and z of the local
            // position are held at zero, and the last step can overshoot 1 slightly.
            t += Time.deltaTime / openingTime;
            base.transform.localPosition = new Vector3(0f, t * openingHeight);
            yield return null;
        }
    }
}
