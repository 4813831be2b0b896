/*
 * Runs the birthday patient's dialogue through one progression enum. NInteract picks an encounter
 * from the current waiting state, and each encounter sets a matching Encounter or Reminding state
 * before it opens a dialogue. Advance and OnCancelDialoge then pick the next waiting state,
 * depending on whether that dialogue finished or was cancelled. Finishing the request dialogue
 * leads to WaitingForSeasoning, and cancelling it leads down the depressed path to WaitingForSoup.
 * NUpdate waits for the player to sit after the first talk, then locks the chair, has ChefSauer
 * start serving and ends in WaitingToTasteSoup.
 */
using DevConsole;
using UnityEngine;

public class BirthdayPatient : NPC
{
    public enum ProgressionStates
    {
        Waiting1,
        Encounter1,

        Waiting2,
        Encounter2,

        Waiting2_Depressed,
        EncounterDepressed,

        WaitingForSeasoning,
        RemindingOfRecipe,
        WaitingForSoup,

        WaitingToTasteSoup
    }
    public ProgressionStates progressionStates;
    public AudioClip talk;
    /// <summary>
    /// RecipeToString reads only the first three entries, while IsSoupSeasoned compares the whole
    /// array.
    /// </summary>
    public SpicePickup.SpiceType[] recipe;
    public ChefSauer sauer;
    
    public Seat playerChair;
    /// <summary>
    /// Set once the seated reaction has run; together with the switch to WaitingToTasteSoup it
    /// keeps NUpdate from starting the serving sequence a second time.
    /// </summary>
    bool sauerNotified = false;

    public GameObject crown;

    /// <summary>
    /// The default label covers states in which CanInteract is false, so it is not offered for
    /// them.
    /// </summary>
    public override string Prompt => progressionStates switch
    {
        ProgressionStates.Waiting1 => "Talk",
        ProgressionStates.Waiting2 => "Ask for Recipe",
        ProgressionStates.Waiting2_Depressed => "Talk",
        ProgressionStates.WaitingForSeasoning => "Ask for Recipe again",

        _ => "Talk"
    };

    /// <summary>
    /// Blocked while the player is seated or moving in or out of a seat, and open only in the four
    /// states that NInteract's switch handles.
    /// </summary>
    public override bool CanInteract => !player.IsSittingOrTransitioning() && (
            progressionStates == ProgressionStates.Waiting1 ||
            progressionStates == ProgressionStates.Waiting2 ||
            progressionStates == ProgressionStates.Waiting2_Depressed ||
            progressionStates == ProgressionStates.WaitingForSeasoning
        );

    protected override void NStart()
    {
        // Reads the static seasoned flag once at start; if the soup already counts as seasoned,
        // the crown starts hidden.
        if (ProgressionManager.soupWasSeasoned)
        {
            crown.SetActive(false);
        }
    }

    protected override void NUpdate()
    {
        // Waiting1 is not in this list, so sitting down before the first talk does not start the
        // serving.
        if (
            progressionStates == ProgressionStates.Waiting2 ||
            progressionStates == ProgressionStates.Waiting2_Depressed ||
            progressionStates == ProgressionStates.WaitingForSeasoning ||
            progressionStates == ProgressionStates.WaitingForSoup
        )
        {
            if (!sauerNotified && player.IsSitting())
            {
                // No Advance or OnCancelDialoge case handles WaitingToTasteSoup, so this lock is
                // not lifted again by this class.
                playerChair.locked = true;

                // Only the accepted path gets the hopeful line. Waiting2, Waiting2_Depressed and
                // WaitingForSoup all get the sad one, so sitting down in Waiting2 without asking
                // is treated like refusing.
                if (progressionStates == ProgressionStates.WaitingForSeasoning)
                {   
                    cb.Stop();
                    cb.clip = talk;
                    cb.Play();

                    Manager.GetInstance<DialogueManager>().Talk(this,
                        "...", 
                        "I hope that you've actually seasoned the soup...", 
                        "We shall see.",
                        "Sauer should come to serve it any second now."
                        );

                    // The birthday check runs only if the static flag is already true at the
                    // moment the player sits.
                    if (ProgressionManager.soupWasSeasoned)
                    {
                        ProgressionManager.CheckForBirthdays();
                    }
                }
                else
                {
                    cb.Stop();
                    cb.clip = talk;
                    cb.Play();

                    npcName = "Sad Birthday Patient";

                    Manager.GetInstance<DialogueManager>().Talk(this, 
                        "Fine then.", 
                        "Guess this will be another tasteless birthday,", 
                        "just like all the ones before..."
                        );
                }

                Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
                sauerNotified = true;
                // Hands control to ChefSauer, which rolls to its current serving point and serves
                // the table from there.
                sauer.StartServing();
                
                // Leaving the watched states ends both this check and CanInteract, so the patient
                // takes no further talks.
                progressionStates = ProgressionStates.WaitingToTasteSoup;
            }
        }
    }

    /// <summary>
    /// Each encounter restarts the talk clip and sets its Encounter state before opening the
    /// dialogue, so that Advance or OnCancelDialoge knows which step to resolve.
    /// </summary>
    void Encounter1()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        progressionStates = ProgressionStates.Encounter1;
        Manager.GetInstance<DialogueManager>().Talk(this, 
            "Oh, how exciting...", 
            "Everyone showed up.",
            "Go on, have a seat.",
            "We're having Fleischsuppe for supper.", 
            "Speaking of Fleischsuppe...",
            "Since you're late, and it's my birthday",
            "would you mind sneaking into the kitchen and seasoning it properly?",
            "Chef Sauer is notoriously bad at that.",
            "I'd tell you which seasonings I want and you'd do the job.",
            "If not, just sit down and wait for the soup to be served...",
            "It's gonna be quite horrendous though.");
    }

    void Encounter2()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        progressionStates = ProgressionStates.Encounter2;

        // The display name follows the player's choice: Happy on this path, Sad on the depressed
        // ones.
        npcName = "Happy Birthday Patient";
        Manager.GetInstance<DialogueManager>().Talk(this,
            "You'll do it?",
            "This is the best birthday ever!",
            "Right, so I would like some",
            RecipeToString(),
            "Add those and the Fleischsuppe will be scrumptious!",
            "Oh, by the way,",
            "Sauer doesn't like being seasoned very much.",
            "You'll have to sneak up on him from behind.",
            "Don't let him catch you!");
    }

    void Encounter2_Depressed()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        progressionStates = ProgressionStates.EncounterDepressed;

        npcName = "Sad Birthday Patient";
        Manager.GetInstance<DialogueManager>().Talk(this,
            "I see how it is...",
            "I thought this party couldn't possibly get more depressing...",
            "Just sit down and wait for the soup.");
    }

    void RemindOfRecipe()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        progressionStates = ProgressionStates.RemindingOfRecipe;
        Manager.GetInstance<DialogueManager>().Talk(this,
            "You forgot the recipe?",
            "Why it's",
            RecipeToString(),
            "It's not that hard to remember...");
    }

    /// <summary>
    /// States outside these four cases are ignored.
    /// </summary>
    protected override void NInteract()
    {
        switch (progressionStates)
        {
            case ProgressionStates.Waiting1:
                Encounter1();
                break;
            case ProgressionStates.Waiting2:
                Encounter2();
                break;

            case ProgressionStates.Waiting2_Depressed:
                Encounter2_Depressed();
                break;

            case ProgressionStates.WaitingForSeasoning:
                RemindOfRecipe();
                break;
        }
    }

    /// <summary>
    /// Stops the talk clip, moves each finished Encounter or Reminding state to its follow-up
    /// waiting state and unlocks the chair. For example, Encounter2 leads to WaitingForSeasoning,
    /// where talking again only repeats the recipe.
    /// </summary>
    public override void Advance()
    {
        cb.Stop();

        switch (progressionStates)
        {
            case ProgressionStates.Encounter1:
                playerChair.locked = false;
                progressionStates = ProgressionStates.Waiting2;
                break;

            case ProgressionStates.Encounter2:
                playerChair.locked = false;
                progressionStates = ProgressionStates.WaitingForSeasoning;
                break;

            case ProgressionStates.EncounterDepressed:
                playerChair.locked = false;
                progressionStates = ProgressionStates.WaitingForSoup;
                break;

            case ProgressionStates.RemindingOfRecipe:
                playerChair.locked = false;
                progressionStates = ProgressionStates.WaitingForSeasoning;
                break;
        }
    }

    /// <summary>
    /// Cancelling differs from Advance only for the first two encounters. A cancelled Encounter1
    /// returns to Waiting1 so the intro can be replayed, and it leaves the chair lock untouched. A
    /// cancelled Encounter2 counts as refusing and leads to Waiting2_Depressed.
    /// </summary>
    public override void OnCancelDialoge()
    {
        cb.Stop();

        switch (progressionStates)
        {
            case ProgressionStates.Encounter1:
                progressionStates = ProgressionStates.Waiting1;
                break;

            case ProgressionStates.Encounter2:
                playerChair.locked = false;
                progressionStates = ProgressionStates.Waiting2_Depressed;
                break;

            case ProgressionStates.EncounterDepressed:
                playerChair.locked = false;
                progressionStates = ProgressionStates.WaitingForSoup;
                break;

            case ProgressionStates.RemindingOfRecipe:
                playerChair.locked = false;
                progressionStates = ProgressionStates.WaitingForSeasoning;
                break;
        }
    }

    /// <summary>
    /// Joins the spice names as "X, Y and Z". Only indices 0 to 2 are read, so recipe needs at
    /// least three entries.
    /// </summary>
    string RecipeToString()
    {
        string s = "";
        s += SpicePickup.GetNameFromType(recipe[0]) + ", ";
        s += SpicePickup.GetNameFromType(recipe[1]) + " and ";
        s += SpicePickup.GetNameFromType(recipe[2]);

        return s;
    }

    public bool IsSoupSeasoned()
    {
        // Matches when the sizes are equal and every recipe spice appears in the soup, in any
        // order. For recipe {A,B,C}, soup {C,A,B} passes, while {A,B} and {A,B,C,A} both fail the
        // count check.
        if (recipe.Length == sauer.spicesInSoup.Count)
        {
            foreach (SpicePickup.SpiceType spice in recipe)
            {
                if (!sauer.spicesInSoup.Contains(spice))
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    //Cheat
    [Binding("WarpTo")]
    public static void WarpPlayer()
    {
        // Dev console command that teleports the first PlayerController found to a fixed world
        // position.
        FindObjectOfType<PlayerController>().Teleport(new Vector3(70,0,125));
    }
}
