/*
 * Plays a voice-acted clip through the given audio source and shows its dialogue with
 * interlocuter, made persistent through the dialogue manager.
 */
using UnityEngine;

public class VoiceActingDialogueTrigger : Trigger
{
    public NPC interlocuter;
    public VoiceActingDialogue voiceActing;
    public AudioSource audioSource;
    public override bool OnTrigger()
    {
        audioSource.clip = voiceActing.voiceActing;
        audioSource.Play();
        DialogueManager dialogueManager = Manager.GetInstance<DialogueManager>();
        dialogueManager.Talk(interlocuter, voiceActing);
        dialogueManager.MakeDialoguePersistent();
        return true;
    }
}
