/*
 * Lets the player place soap under the showers. While bubbles are running, the Wolfram cleaner
 * character slips when it enters this collider.
 */
using System.Linq;
using UnityEngine;

public class SoapShowerTrigger : MonoBehaviour, IInteractable
{
    private PlayerController player;
    public GameObject soapOnGround;
    public AudioClip soapPlaceSFX;
    private bool soapPlaced;
    public ParticleSystem bubbles;
    public AudioSource bubblesSFX;
    public WolframCleaner wolframCleaner;
    public Shower[] showers;
    string IInteractable.Prompt => "Place Soap";
    bool IInteractable.CanInteract
    {
        get
        {
            if (!soapPlaced)
            {
                // Offered only once, and only while the player holds an item of pickup type Key.
                return player.HasItem(GeneralPickup.PickupType.Key);
            }
            return false;
        }
    }
    private void Start()
    {
        player = FindObjectOfType<PlayerController>();
    }
    void IInteractable.Interact()
    {
        player.Discard(GeneralPickup.PickupType.Key);
        soapOnGround.SetActive(value: true);
        bubblesSFX.PlayOneShot(soapPlaceSFX);
        soapPlaced = true;
        // Bubbles start at once only if a shower is already running; otherwise nothing bubbles
        // until TryBubble is called later.
        if (showers.Any((Shower x) => x.isRunning))
        {
            TryBubble();
        }
    }
    public void TryBubble()
    {
        // The isPlaying check stops the bubbles, sound and spoken line from restarting while
        // bubbles already play.
        if (soapPlaced && !bubbles.isPlaying)
        {
            bubbles.Play();
            bubblesSFX.Play();
            Manager.GetInstance<DialogueManager>().TalkPlayer("This should make the floor nice and slippery!");
            Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        // Slipping needs running bubbles and a name match with the cleaner's GameObject.
        if (bubbles.isPlaying && other.gameObject.name.Equals(wolframCleaner.gameObject.name))
        {
            wolframCleaner.Slip();
        }
    }
}
