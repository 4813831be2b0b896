/*
 * Delivers a fixed speech one line at a time. Each NextLine call restarts the talk clip at a
 * random point and hands the next entry of lines to the DialogueManager. Advance stops the clip,
 * and NextScene loads OfficeArea.
 */
using UnityEngine;
public class RandolphIntro : NPC {
    public string[] lines = new string[]{
        "Now, lastly, I'd like to say one more thing.",
        "Remember that this is the beginning of a new era.",
        "A new era of medical research starting right here at the Heilwald Klinikum.",
        "And thus I set myself one golden rule.",
        "And it is a rule you should all heed as well:",
        "No one dies at Heilwald!",
        "We must always provide a better, or at the very least, a different option.",
        "<color=#FF2F2F>No one dies at Heilwald.</color>"
    };
    public int currentLinePtr;
    public AudioClip talk;
    DialogueManager dialogueManager;

    protected override void NStart(){
        dialogueManager = Manager.GetInstance<DialogueManager>();
    }
    public void NextLine(){
        cb.clip = talk;
        // The random start means each line begins at a different point of the clip.
        cb.time = Random.Range(0f, talk.length);
        cb.Play();
        // currentLinePtr moves past each line it shows, so once every entry has been shown, a
        // further call indexes past the end of lines.
        dialogueManager.Talk(this, lines[currentLinePtr++]);
        dialogueManager.MakeDialoguePersistent();
    }
    public override void NextScene(){
        MapManager.Load("OfficeArea", true, 0.5f);
    }
    public override void Advance(){
        cb.Stop();
    }
}
