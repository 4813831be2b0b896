/*
 * A receptionist with a two-round talk. The public RemindingOfAppointment asks the opening
 * question, and Advance after it makes her interactable in Waiting2. Interacting starts
 * Encounter1; Advance then ends in Waiting3, while cancelling goes back to Waiting2 so the player
 * can ask again.
 */
using UnityEngine;
public class Receptionist : NPC {
    public enum ProgressionStates{
        Waiting1,
        RemindingOfAppointment,
        Waiting2,
        Encounter1,
        Waiting3
    }
    public ProgressionStates progressionStates;
    [Header("Dialogue")]
    public AudioClip talk;

    public override string Prompt => "Talk";
    /// <summary>
    /// Offered only in Waiting2, so NInteract cannot restart Encounter1 while it is running or
    /// after it has finished.
    /// </summary>
    public override bool CanInteract => progressionStates == ProgressionStates.Waiting2;

    public void RemindingOfAppointment(){
        cb.Stop();
        cb.clip = talk; cb.Play();
        progressionStates = ProgressionStates.RemindingOfAppointment;
        Manager.GetInstance<DialogueManager>().Talk(this, "Do you have an appointment?");
        Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
    }
    public void Encounter1(){
        cb.Stop();
        cb.clip = talk; cb.Play();
        progressionStates = ProgressionStates.Encounter1;
        Manager.GetInstance<DialogueManager>().Talk(
            this, "You think you don't, huh?", "Well, let me check...", "...", "Aha, looks like you do have an appointment right about now!", "Isn't that curious -", "Yes, it was issued by Dr. Randolph himself.", "A quick dental examination, evaluation and reparation.", "Please have a seat in the waiting room, Nurse Sabine will be right with you."
        );
    }

    protected override void NInteract(){
        Encounter1();
    }
    public override void Advance(){
        cb.Stop();
        switch (progressionStates){
            case ProgressionStates.RemindingOfAppointment:
                progressionStates = ProgressionStates.Waiting2;
                break;
            case ProgressionStates.Encounter1:
                progressionStates = ProgressionStates.Waiting3;
                break;
        }
    }
    public override void OnCancelDialoge(){
        cb.Stop();
        // A cancelled opening question stays in RemindingOfAppointment; only a cancelled
        // Encounter1 is rolled back.
        if (progressionStates == ProgressionStates.Encounter1) progressionStates = ProgressionStates.Waiting2;
    }
}
