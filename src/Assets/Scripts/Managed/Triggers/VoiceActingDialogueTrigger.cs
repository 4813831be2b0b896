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
        DialogueManager instance = Manager.GetInstance<DialogueManager>();
        instance.Talk(interlocuter, voiceActing);
        instance.MakeDialoguePersistent();
        return true;
    }
}
