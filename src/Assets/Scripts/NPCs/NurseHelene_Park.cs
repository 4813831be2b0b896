/*
 * Walks a nurse to a smoking spot, then idles there facing away from it. Each interaction plays
 * the next of three conversations while she is in Talking. Advance moves the index on and returns
 * her to Smoking; a cancel returns her without moving it on, so that talk repeats next time.
 */
using UnityEngine;

public class NurseHelene_Park : NPC
{
  public enum ProgressionStates
  {
    GoingToSmokingArea,
    Smoking,
    Talking
  }

  public ProgressionStates progressionStates;
  private DialogueManager dialogueManager;

  public AudioClip talk;

  private int dialogueIndex;

  public Transform smokingLocation;

  public override string Prompt => "Talk";
  /// <summary>
  /// With index 0–2 allowed, three talks are possible; the third Advance raises it to 3 and the
  /// prompt disappears.
  /// </summary>
  public override bool CanInteract => progressionStates == ProgressionStates.Smoking && dialogueIndex <= 2;

  protected override void NStart()
  {
    dialogueManager = Manager.GetInstance<DialogueManager>();
    GoToLocation(smokingLocation.position);
    animator.CrossFadeInFixedTime("Walk", .2f);
  }

  protected override void NUpdate()
  {
    switch (progressionStates)
    {
      case ProgressionStates.GoingToSmokingArea:
        Rotate(true);
        Accelerate(1f);

        // Once tracking ends she starts smoking.
        if (IsTracking)
          return;

        progressionStates = ProgressionStates.Smoking;
        animator.CrossFadeInFixedTime("Idle", .2f);
        break;

      case ProgressionStates.Smoking:
        Rotate(-smokingLocation.forward);
        break;
    }
  }

  protected override void NInteract()
  {
    cb.Stop();
    cb.clip = talk;
    cb.Play();

    // Talking makes CanInteract false, so no new talk can start during a conversation.
    progressionStates = ProgressionStates.Talking;

    switch (dialogueIndex)
    {
      default:
        break;

      case 0:
        Manager.GetInstance<DialogueManager>().Talk(this, "Jesus, what weather.", "It's been raining like this for days - ", "with no end in sight.", "It's kinda soothing though, don't you think?");
        break;

      case 1:
        Manager.GetInstance<DialogueManager>().Talk(this, "Have you seen that massive, bulky building over there?", "That's the new dental facility commissioned by Dr. Randolph.",
        "Looks more like a giant torture chamber to me though - ", "I mean, it doesn't even have windows!", "They really made this look as uninviting as possible...");
        break;

      case 2:
        Manager.GetInstance<DialogueManager>().Talk(this, "I think that building has truly ruined this park's mood for me.", "I used to sit and talk here with my patients",
        "but no one really wants to come here anymore.", "Completely understandable of course.", "Especially because of those weird ventilation shafts that they've installed - ", "they're incredibly noisy.",
        "I don't even know what's releasing all this steam in the first place.");
        break;
    }
  }

  public override void Advance()
  {
    cb.Stop();
    // Only a finished conversation moves the index on.
    dialogueIndex++;
    progressionStates = ProgressionStates.Smoking;
  }

  public override void OnCancelDialoge()
  {
    cb.Stop();
    progressionStates = ProgressionStates.Smoking;
  }
}
