/*
 * Crack plays a random crackSFX clip on the object's AudioSource and starts crackVFX, and Awake
 * must run first.
 */
using UnityEngine;

public class Teeth : MonoBehaviour
{
    public AudioClipCollectionObject crackSFX;
    public ParticleSystem crackVFX;

    private AudioSource audioSource;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void Crack()
    {
        audioSource.PlayOneShot(crackSFX.Get());
        crackVFX.Play();
    }
}
