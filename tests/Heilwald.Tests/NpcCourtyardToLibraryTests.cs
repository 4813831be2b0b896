/*
 * Drives NPC encounters in the trashyard, courtyard, bathhouse, attic and library through
 * simulated frames and player input. Each scene is built in code by a static builder method that
 * Restart registers in Host.Scenes under its own method name, so the base class's Load finds it by
 * that name. Tests then act through Use, Walk and Talk and check the shown dialogue line, the
 * active scene and boolean entries in Save/Progression.xml. Restart clears static state but keeps
 * the save file, so deleting Save/Progression.xml first is what gives a pass with no progression.
 */
using System;
using System.IO;
using System.Reflection;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

public class NpcCourtyardToLibraryTests : GameTest
{
    /// <summary>
    /// The base constructor has already run NewRun and GameScenes.Register; Restart runs NewRun
    /// again and then adds this class's builders to Host.Scenes.
    /// </summary>
    public NpcCourtyardToLibraryTests() => Restart();

    [Fact]
    public void J28_CourtyardAndTrashyard()
    {
        // The trash collector drops from the pile and asks for trash; the toilet patient asks for his watch
        ProgressionManager.toiletPatientHasWater = true;
        // The flag is a static field, so it is set before Load to be in place when the scene's
        // objects start.
        Load("Trashyard");
        TrashCollector collector = Find<TrashCollector>();
        ToiletPatient_Yard patient = Find<ToiletPatient_Yard>();
        // The collector's entrance steps are called directly, in order, instead of waiting for
        // them to fire on their own.
        collector.Drop();
        collector.HitGround();
        collector.Idle();
        Host.Run(1.5f);

        // Walked away from in the middle of his request, he asks again when the player comes back
        Talk(patient);
        // Three seconds back and three forward return the player to about where he stood, so the
        // patient is in reach again.
        Walk(Keyboard.current.sKey, 3f);
        Walk(Keyboard.current.wKey, 3f);
        Talk(patient, "Didn't expect me to be here, did you?");
        Talk(collector, "Hnnggghhh");

        // A trash from the trashcan: he digs up the pocket watch, and the patient takes it
        Use(V(0, .5f, -2.5f));
        // The interaction just before targets the trashcan at (0, .5, -2.5) from Trashyard; the 5
        // s wait gives the collector's line time to show.
        Talk(collector, "Oh yea, this is the shit!", 5f);
        Host.Run(6f);
        Assert.Equal("Would you look at that!", Line());
        // The pocket watch starts inactive in Trashyard, so by now the collector must have brought
        // it out for this interaction to reach it.
        Use(collector.pocketWatch.transform.position);
        Talk(patient, "You found the watch!");
        Assert.True(Saved("HasWatch"));

        // From then on a trash buys one of his stories a visit, in order
        foreach (string story in new[] { "Back for more, are ya?", "Ah, delightful!" })
        {
            // Each pass gives a trash, hears the next story, then restarts and reloads, as a later
            // visit to the yard would.
            Use(V(0, .5f, -2.5f));
            Talk(Find<TrashCollector>(), story, 5f);
            Restart();
            Load("Trashyard");
        }
        // NewRun has reset the static fields, so this 2 was restored while loading, not kept in
        // memory from the last run.
        Assert.Equal(2, ProgressionManager.trashCollectorOptionalDialogue);

        // The courtyard: the price and the key; glass is refused, other trash takes him to the ladder; the meds
        foreach (bool wanted in new[] { false, true })
        {
            // Deleting the save makes both passes start without progression, so the courtyard
            // opens with the price and the key.
            File.Delete("Save/Progression.xml");
            Restart();
            Load("Courtyard");
            TrashCollector_Courtyard courtyard = Find<TrashCollector_Courtyard>();
            Talk(courtyard, "Oh, it's you again.");
            Talk(courtyard, "He, I knew you couldn't resist.");
            // Picking up the key fires WaitForTrash through the listener wired in Courtyard.
            Use(courtyard.keyInHand.transform.position);
            if (!wanted)
            {
                // Index 2 is the glass bin, whose handler is PlayerTookGlassTrash.
                Use(Bins[2]);
                Talk(courtyard, "That... is straight up glass?!");
                Assert.True(SteamUserStats.GetAchievement("CRUNCHY_WITH_A_SLICY_AFTERTASTE", out bool crunchy) && crunchy);
            }
            // XOR with 1 flips the lowest bit: if wantedTrash is 0 (bio), the wanted pass uses
            // Bins[0] and the other pass Bins[1] (plastic); if it is 1, they use Bins[1] and
            // Bins[0].
            Use(Bins[(int)courtyard.wantedTrash ^ (wanted ? 0 : 1)]);
            Talk(courtyard, wanted ? "Oh yea, this is it!" : "Hm, not quite what I requested");
            Host.Run(3f);
            Walk(Keyboard.current.wKey, 1.4f);
            Talk(courtyard, "Good luck!", 5f);
            // The meds pickup sits at (0, .5, 16) in Courtyard; picking it up calls both
            // ObtainMeds1 and PlayerHasPickedUpMeds.
            Use(V(0, .5f, 16));
            // Unity's equality makes a destroyed collector compare equal to null: he is expected
            // gone only after the wanted trash.
            Assert.Equal(wanted, courtyard == null);
            Assert.Equal(wanted, Saved("IsAlive"));
            Assert.True(Saved("PlayerHasMeds1"));
        }
    }

    [Fact]
    public void J29_Bathhouse()
    {
        // Wolfram welcomes the player, who undresses at the locker, and sends everybody to the showers
        ProgressionManager.toiletPatientHasWatch = true;
        Load("Bathhouse");
        Wolfram wolfram = Find<Wolfram>();
        PatientSwimmer swimmer = Find<PatientSwimmer>();
        ToiletPatient_Bathhouse toiletPatient = Find<ToiletPatient_Bathhouse>();
        Talk(wolfram, "Good day!");
        // Bathhouse builds this door non-interactable, so the greeting is what opens it.
        Assert.True(wolfram.changingRoomDoors[0].isInteractable);
        // The locker at (-2.5, 1, 0) plays the undress: movement is locked until the wait below
        // ends.
        Use(V(-2.5f, 1, 0));
        Assert.False(Player.canMove);
        Host.Run(1.5f);
        Assert.True(Player.canMove && wolfram.changingRoomExitDoors[0].isInteractable);
        Talk(wolfram, "Alright, welcome to today's aqua therapy session");

        // The patient showers and waits in the pool hall; the player showers; Wolfram goes to report
        Until(() => swimmer.progressionStates == PatientSwimmer.ProgressionStates.Waiting2);
        // Twenty is the z of poolHallWaitingPosition in Bathhouse; precision 0 compares the
        // rounded values.
        Assert.Equal(20f, swimmer.transform.position.z, 0);
        // This is the shower whose onInteractWorking calls wolfram.OnPlayerTakeShower.
        Use(V(0, 1, -2.5f));
        Talk(wolfram, "What?");
        Until(() => wolfram.progressionStates == Wolfram.ProgressionStates.Reporting);
        // Bathhouse builds the report room door locked.
        Assert.False(wolfram.reportRoomDoor.locked);

        // The toilet patient runs to the pool and gives his thanks
        toiletPatient.RunAway();
        Until(() => toiletPatient.progressionStates == ToiletPatient_Bathhouse.ProgressionStates.Waiting2);
        Talk(toiletPatient, "You made it!");
        Assert.True(Saved("InPool") && SteamUserStats.GetAchievement("THE_FINAL_DUMP", out bool dump) && dump);

        // The warp: the patients are gone and Wolfram hunts the player, who has showered, down
        wolfram.Warp();
        // The warp steps are called directly; one frame after the monologue lets its first line
        // reach the text display.
        wolfram.WarpPlayerMonologue();
        Host.Step();
        Assert.Equal("What... was that?", Line());
        wolfram.WarpComplete();
        Until(() => wolfram.progressionStates == Wolfram.ProgressionStates.Overwhelm_Shower);
        // Compared through Unity's equality, so this holds once the swimmer has been destroyed.
        Assert.True(swimmer == null);
        // Caught checks the player's catch animation, calls NextScene and expects Bathhouse_Shower
        // after 2.5 s.
        Caught("WolframCatch", wolfram, "Bathhouse_Shower");

        // In the showers he flees and bonks on the pipe twice, a valve turned each time: the water drains
        WolframShower shower = Find<WolframShower>();
        // Activate starts Wolfram's run in the shower scene.
        shower.Activate();
        string[] outflow = { "It's water outflow has decreased!", "That did it!" };
        for (int valve = 0; valve < 2; valve++)
        {
            Until(() => shower.state == WolframShower.States.Bonked);
            // The first pass walks for zero seconds and the second for .3 s, bringing the player
            // to the bonked Wolfram each time.
            Walk(Keyboard.current.wKey, valve * .3f);
            Talk(shower);
            Assert.False(Player.canMove);
            Host.Run(1f);
            // StopTurning and CrawlOff are called directly; the frame after lets the valve's line
            // show.
            shower.StopTurning();
            shower.CrawlOff();
            Host.Step();
            Assert.Equal(outflow[valve], Line());
        }
        Host.Run(8f);
        Assert.False(shower.exitDoor.locked);
        // The water point starts at y = 1 in Bathhouse_Shower; after draining it is expected at
        // -2, to one decimal.
        Assert.Equal(-2f, shower.water.position.y, 1);

        // Without the watch given, no toilet patient; walking away from Wolfram twice: warned, then caught
        File.Delete("Save/Progression.xml");
        Restart();
        Load("Bathhouse");
        wolfram = Find<Wolfram>();
        // NewRun reset toiletPatientHasWatch and the save is gone, so the patient is expected
        // absent.
        Assert.True(Find<ToiletPatient_Bathhouse>() == null);
        Talk(wolfram, "Good day!");
        Use(V(-2.5f, 1, 0));
        Host.Run(1.5f);
        Talk(wolfram);
        // S is pressed and kept held while the frames run, so the player keeps walking away from
        // Wolfram.
        Keyboard.current.sKey.Press();
        Until(() => Line() == "What do you think you're doing?");
        Until(() => wolfram.progressionStates == Wolfram.ProgressionStates.Overwhelm_Detention);
        Caught("WolframCatch", wolfram, "PrisonBlock");

        // Hunted without a shower: caught to the cleaner, who catches too, and slips on the soap
        Restart();
        Load("Bathhouse");
        wolfram = Find<Wolfram>();
        // Warp runs without the player having showered this run, which leads to the
        // Overwhelm_NoShower state.
        wolfram.Warp();
        wolfram.WarpComplete();
        Until(() => wolfram.progressionStates == Wolfram.ProgressionStates.Overwhelm_NoShower);
        Caught("WolframCatch", wolfram, "Bathhouse_Cleaner");
        WolframCleaner cleaner = Find<WolframCleaner>();
        cleaner.GoAfterPlayer();
        Until(() => cleaner.state == WolframCleaner.States.Overwhelming);
        // The cleaner's catch reloads Bathhouse_Cleaner, destroying the old cleaner, so the new
        // one is looked up next.
        Caught("CleanerCatch", cleaner, "Bathhouse_Cleaner");
        Assert.True(cleaner == null);
        cleaner = Find<WolframCleaner>();
        // The pickup at (-2.5, .5, 0) is wired to PlayerTakeSoap in Bathhouse_Cleaner.
        Use(V(-2.5f, .5f, 0));
        Assert.Equal("Hm... could be useful.", Line());
        // These two interactions target the soap trigger's box at (0, .5, 4) and the non-working
        // shower at (2.5, 1, 0), which calls PlayerTestShowers and TryBubble.
        Use(V(0, .5f, 4));
        Use(V(2.5f, 1, 0));
        Assert.Equal("This should make the floor nice and slippery!", Line());
        cleaner.GoAfterPlayer();
        Until(() => cleaner.state == WolframCleaner.States.Dead);
        // Bathhouse_Cleaner hides the exit key, so it shows only after the cleaner's death.
        Assert.True(cleaner.exitKey.activeSelf);
    }

    [Fact]
    public void J30_LibraryAndAttic()
    {
        // Before Gregory is found, Dokhu is not in the library (the crown was found earlier)
        ProgressionManager.crownWasObtained = true;
        Load("HausersLibrary");
        // Compared through Unity's equality; null means no Dokhu_Library exists in the loaded
        // scene.
        Assert.True(Find<Dokhu_Library>() == null);

        // Hauser's condition; Dokhu asks for Gregory, and takes the crown once the player knows of his birthday
        Restart();
        Load("Attic");
        Hauser hauser = Find<Hauser>();
        Dokhu dokhu = Find<Dokhu>();
        Talk(hauser, "What? Another one?");
        Assert.False(hauser.atticBarrier.activeSelf);
        // The 11 s wait lets the dialogue reach the line about Gregory before it is checked.
        Talk(dokhu, "Oh, I was looking for <color=#FF2F2F>Gregory", 11f);
        Assert.False(dokhu.CanInteract);
        // LearnDokhusBirthday is called on the scene's ProgressionManager instance.
        Find<ProgressionManager>().LearnDokhusBirthday();
        Assert.Equal("Give Paper Crown", dokhu.Prompt);
        Talk(dokhu, "...");
        Assert.True(dokhu.crown.activeSelf && !dokhu.hat.activeSelf && Saved("HasCrown"));

        // The gift on the desk, the attic key taken, Gregory found and given to Dokhu
        hauser.Encounter2();
        Host.Step();
        Assert.StartsWith("You really like snooping around", Line());
        // The attic key at (-2.5, .5, 0) calls hauser.PlayerTakeAtticKey; the next use picks up
        // Gregory at (-2, .5, 2).
        Use(V(-2.5f, .5f, 0));
        Assert.Equal("I mean, he said not to take anything but...", Line());
        Use(V(-2, .5f, 2));
        Assert.Equal("What a huge lad!", Line());
        dokhu.PlayerExitAttic();
        Assert.Equal("Give Teddy Bear", dokhu.Prompt);
        Talk(dokhu, "Gregory!", 2f);
        Assert.True(Saved("HasGregory"));

        // Unseen, Hauser warps ahead of the player, chases and catches him: the transition to the library
        LookAt(Player, V(0, 1, 6));
        Keyboard.current.wKey.Press();
        Until(() => hauser.progressionStates == Hauser.ProgressionStates.Chasing);
        Keyboard.current.wKey.Release();
        Until(() => hauser.progressionStates == Hauser.ProgressionStates.Overwhelming);
        Assert.True(Player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("HauserCatch"));
        // The catch goes first to Transition_Lore, then on to HausersLibrary, the nextScene of
        // hauser.toLibrary.
        Until(() => ActiveScene == "Transition_Lore");
        Until(() => ActiveScene == "HausersLibrary");

        // Dokhu in the library walks off to the pedestal and tells of it
        Dokhu_Library library = Find<Dokhu_Library>();
        Assert.True(library.crown.activeSelf);
        Talk(library, "Good god, how did all this happen?");
        Until(() => library.progressionStates == Dokhu_Library.ProgressionStates.Waiting2);
        Talk(library, "See that thing over there?");
        Assert.True(Saved("PedestalUnlocked"));
    }

    #region Scenes

    // The courtyard's bins of bio, plastic and glass trash
    static readonly Vector3[] Bins = { V(-2.5f, .5f, 0), V(2.5f, .5f, 0), V(0, .5f, -2.5f) };

    /// <summary>
    /// Load runs this builder by name for the "Trashyard" scene; like the other gameplay builders
    /// it starts with GameScenes.Base.
    /// </summary>
    static void Trashyard()
    {
        GameScenes.Base();
        TrashCollector collector = Npc<TrashCollector>(V(0, 0, 2.5f));
        collector.patrolPoints = new[] { Point(collector.transform.position) };
        collector.trashPiles = new[] { Point(V(2.5f, 0, 2.5f)) };
        collector.pocketWatch = Pickup(GeneralPickup.PickupType.PocketWatch, V(2, .5f, 1)).gameObject;
        // The watch is inactive at first.
        collector.pocketWatch.SetActive(false);
        collector.trashcans = new[] { Box<Trashcan>(V(0, .5f, -2.5f)) };
        // The trashcan is built non-interactable.
        collector.trashcans[0].interactable = false;
        Npc<ToiletPatient_Yard>(V(-2.5f, 0, 0));
    }

    static void Courtyard()
    {
        GameScenes.Base();
        TrashCollector_Courtyard collector = Npc<TrashCollector_Courtyard>(V(0, 0, 2.5f));
        Key key = Box<Key>(V(0, 1, 1.7f));
        key.gameObject.AddComponent<MeshRenderer>();
        key.gameObject.SetActive(false);
        key.onPickUp.AddListener(collector.WaitForTrash);
        collector.keyInHand = key.gameObject;
        // The handlers follow the order of Bins (bio, plastic, glass), so bin i calls took[i].
        UnityAction[] took = { collector.PlayerTookBioTrash, collector.PlayerTookPlasticTrash, collector.PlayerTookGlassTrash };
        for (int i = 0; i < 3; i++) Box<Trashcan>(Bins[i]).onTakeTrash.AddListener(took[i]);
        collector.ladderLocation = Point(V(0, 0, 10));
        collector.feastingLocation = Point(Vector3.zero);
        collector.deathLocation = Point(V(5, 0, 5));
        // The ladder trigger moves the player to (0, 0, 14) and calls PlayerHasClimbedUp when the
        // warp ends.
        collector.ladderTrigger = Box<SmoothTeleportTrigger>(V(0, 3, 10));
        collector.ladderTrigger.destination = Point(V(0, 0, 14));
        collector.ladderTrigger.fader = GameScenes.Add<Image>("LadderFader");
        collector.ladderTrigger.onWarpEnd.AddListener(collector.PlayerHasClimbedUp);
        GeneralPickup meds = Pickup(GeneralPickup.PickupType.Anesthetics, V(0, .5f, 16));
        // ProgressionManager is looked up in the scene being built.
        meds.onPickUp.AddListener(UnityEngine.Object.FindObjectOfType<ProgressionManager>().ObtainMeds1);
        meds.onPickUp.AddListener(collector.PlayerHasPickedUpMeds);
    }

    static void Bathhouse()
    {
        GameScenes.Base();
        Wolfram wolfram = Npc<Wolfram>(V(0, 0, 2.5f));
        wolfram.changingRoomDoors = new[] { Door(V(-10, 0, 0)) };
        wolfram.changingRoomExitDoors = new[] { Door(V(-10, 0, 5)) };
        // Both changing room doors start non-interactable; the test expects the greeting and the
        // locker to open them.
        wolfram.changingRoomDoors[0].isInteractable = wolfram.changingRoomExitDoors[0].isInteractable = false;
        wolfram.reportRoomDoor = Door(V(10, 0, -10), true);
        wolfram.poolHallDoor = Door(V(10, 0, 10));
        wolfram.firstMeetingPosition = Point(V(2.5f, 0, 0));
        wolfram.reportPosition = Point(V(0, 0, -20));
        wolfram.patrolPoints = new[] { Point(V(0, 0, -3)) };
        Locker locker = Box<Locker>(V(-2.5f, 1, 0));
        locker.gameObject.AddComponent<AudioSource>().clip = GameScenes.Clip("Undress");
        locker.wolfram = wolfram;
        Shower(V(0, 1, -2.5f)).onInteractWorking.AddListener(wolfram.OnPlayerTakeShower);
        PatientSwimmer swimmer = Npc<PatientSwimmer>(V(-5, 0, 5));
        swimmer.shower = Shower(V(-10, 1, 10));
        swimmer.shower.navmeshTarget = Point(V(-8, 0, 10));
        swimmer.poolHallWaitingPosition = Point(V(0, 0, 20));
        wolfram.patients = new[] { swimmer };
        // The pool door is built locked and handed to the toilet patient.
        Door poolDoor = Door(V(5, 0, 10), true);
        ToiletPatient_Bathhouse toiletPatient = Npc<ToiletPatient_Bathhouse>(V(5, 0, 0));
        toiletPatient.poolDoor = poolDoor;
        toiletPatient.poolPosition = Point(V(5, 0, 20));
        toiletPatient.inflatablePosition = Point(V(2.5f, 0, 0));
    }

    static void Bathhouse_Cleaner()
    {
        GameScenes.Base();
        WolframCleaner cleaner = Npc<WolframCleaner>(V(0, 0, 20));
        cleaner.patrolPoints = new[] { Point(V(0, 0, 40)) };
        cleaner.exitKey.SetActive(false);
        // A 4 by 1 by 3 trigger box; Fill gives it generated defaults for its unset references.
        SoapShowerTrigger soap = Fill(Box<SoapShowerTrigger>(V(0, .5f, 4), V(4, 1, 3)));
        soap.wolframCleaner = cleaner;
        soap.soapOnGround.SetActive(false);
        soap.showers = new[] { Shower(V(2.5f, 1, 0)) };
        // The shower is built not working, so interacting with it fires onInteractNotWorking.
        soap.showers[0].isWorking = false;
        soap.showers[0].onInteractNotWorking.AddListener(cleaner.PlayerTestShowers);
        soap.showers[0].onInteractNotWorking.AddListener(soap.TryBubble);
        Pickup(GeneralPickup.PickupType.Key, V(-2.5f, .5f, 0)).onPickUp.AddListener(cleaner.PlayerTakeSoap);
    }

    static void Bathhouse_Shower()
    {
        PlayerController player = GameScenes.Base();
        // The player stands at z = 18 facing 180 degrees, toward negative z.
        player.transform.position = V(0, 0, 18);
        player.transform.eulerAngles = V(0, 180, 0);
        WolframShower wolfram = Npc<WolframShower>(V(0, 0, 33));
        wolfram.patrolPoints = new[] { Point(Vector3.zero), Point(V(0, 0, 35)) };
        (wolfram.leftValve, wolfram.rightValve, wolfram.water) = (Point(Vector3.zero), Point(Vector3.zero), Point(Vector3.up));
        wolfram.exitDoor = Door(V(0, 0, -10), true);
        // A 4 by 1 by 1 trigger at (0, 2.2, 15) that reports to this WolframShower.
        Box<PipeBonkTrigger>(V(0, 2.2f, 15), V(4, 1, 1)).wolframShower = wolfram;
    }

    static void Attic()
    {
        GameScenes.Base();
        Hauser hauser = Npc<Hauser>(V(0, 0, -2.5f));
        // The transition object names the scene Hauser's catch loads.
        hauser.toLibrary = ScriptableObject.CreateInstance<SceneTransitionObject>();
        hauser.toLibrary.nextScene = "HausersLibrary";
        Key atticKey = Box<Key>(V(-2.5f, .5f, 0));
        atticKey.gameObject.AddComponent<MeshRenderer>();
        atticKey.onPickUp.AddListener(hauser.PlayerTakeAtticKey);
        Pickup(GeneralPickup.PickupType.Gregory, V(-2, .5f, 2)).onPickUp.AddListener(hauser.PlayerTakeGregory);
        Box<HauserTeleportTrigger>(V(0, 1, 6), Vector3.one).destination = Point(V(0, 0, 12));
        // Dokhu's crown is hidden until the player gives it to him.
        Npc<Dokhu>(V(2.5f, 0, 0)).crown.SetActive(false);
    }

    static void HausersLibrary()
    {
        GameScenes.Base();
        Dokhu_Library dokhu = Npc<Dokhu_Library>(V(0, 0, 2.5f));
        // Dokhu starts at his own current position.
        dokhu.currentPosition = Point(dokhu.transform.position);
        dokhu.pedestalPosition = Point(V(2.5f, 0, 0));
    }

    static void Transition_Lore()
    {
        // Only the managers and the transition with its text are built, with no player.
        GameScenes.Managers();
        GameScenes.Add<SceneTransition>("Transition").textDisplay = GameScenes.Add<TextMeshProUGUI>("Lore");
    }

    #endregion

    #region Helpers

    // A new run with these scenes registered
    static void Restart()
    {
        NewRun();
        foreach (Action scene in new Action[] { Trashyard, Courtyard, Bathhouse, Bathhouse_Cleaner, Bathhouse_Shower, Attic, HausersLibrary, Transition_Lore })
        {
            // A static method group's Method.Name is the method's own name, so Trashyard is stored
            // under "Trashyard", the name Load passes.
            Host.Scenes[scene.Method.Name] = scene;
        }
    }

    // An NPC as its prefab holds it: on its feet, eyes in its head, seeing everything, stopping where it goes
    static T Npc<T>(Vector3 position) where T : NPC
    {
        // Fill runs before the settings below, which then set these members to fixed values.
        T npc = Fill(GameScenes.Character<T>(typeof(T).Name, position));
        npc.npcName = typeof(T).Name;
        // ~0 sets every bit, so the mask takes in all layers.
        npc.viewMask = ~0;
        npc.stoppingDistance = .5f;
        npc.GetComponent<CharacterController>().center = Vector3.up;
        // The head is placed 1.6 units above the feet before parenting; SetParent keeps its world
        // position by default.
        npc.head = Point(position + Vector3.up * 1.6f);
        npc.head.SetParent(npc.transform);
        return npc;
    }

    /// <summary>
    /// Component types Fill creates on a new GameObject named after the field.
    /// </summary>
    static readonly Type[] Parts = { typeof(AudioSource), typeof(ParticleSystem), typeof(MeshRenderer), typeof(PlayableDirector) };

    // The references the scene file sets: clips, clip collections, sources, effects, renderers, objects
    static T Fill<T>(T component) where T : Component
    {
        // GetFields without flags returns only public instance fields, so private and static ones
        // are left alone.
        foreach (FieldInfo field in component.GetType().GetFields())
        {
            // Skips fields that already hold a live Unity object; a destroyed one compares equal
            // to null under Unity's equality and is replaced.
            if (field.GetValue(component) is UnityEngine.Object set && set != null) continue;
            Type type = field.FieldType;
            // A field is filled only if it is an AudioClip, an AudioClipCollectionObject, a
            // GameObject or one of Parts; any other type leaves value null and the field
            // untouched.
            object value = type == typeof(AudioClip) ? GameScenes.Clip(field.Name)
                : type == typeof(AudioClipCollectionObject) ? ScriptableObject.CreateInstance<AudioClipCollectionObject>()
                : type == typeof(GameObject) ? new GameObject(field.Name)
                : Array.IndexOf(Parts, type) >= 0 ? new GameObject(field.Name).AddComponent(type) : null;
            // Collections and audio sources each get one clip named after the field.
            if (value is AudioClipCollectionObject clips) clips.clips = new[] { GameScenes.Clip(field.Name) };
            if (value is AudioSource source) source.clip = GameScenes.Clip(field.Name);
            if (value != null) field.SetValue(component, value);
        }
        return component;
    }

    static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

    static Transform Point(Vector3 position)
    {
        Transform point = new GameObject("Point").transform;
        point.position = position;
        return point;
    }

    // An object with its box collider; a trigger when its size is given
    static T Box<T>(Vector3 position, Vector3 triggerSize = default) where T : Component
    {
        T component = GameScenes.Add<T>(typeof(T).Name);
        component.transform.position = position;
        BoxCollider box = component.GetComponent<BoxCollider>() ?? component.gameObject.AddComponent<BoxCollider>();
        // With the default size of zero the collider stays solid and keeps its own size; any other
        // size turns it into a trigger of that size.
        if (triggerSize != Vector3.zero) (box.size, box.isTrigger) = (triggerSize, true);
        return component;
    }

    static GeneralPickup Pickup(GeneralPickup.PickupType type, Vector3 position)
    {
        GeneralPickup pickup = Box<GeneralPickup>(position);
        pickup.pickupType = type;
        return pickup;
    }

    static Door Door(Vector3 position, bool locked = false)
    {
        Door door = GameScenes.Add<Door>("Door");
        (door.transform.position, door.locked) = (position, locked);
        return door;
    }

    /// <summary>
    /// The shower also gets Fill's defaults, such as its audio.
    /// </summary>
    static Shower Shower(Vector3 position) => Fill(Box<Shower>(position));

    static PlayerController Player => Find<PlayerController>();

    /// <summary>
    /// Looks up the player every call, so it follows a scene reload.
    /// </summary>
    static void Use(Vector3 point) => Interact(Player, point);

    /// <summary>
    /// The key is held for the given seconds of simulated time; zero seconds presses and releases
    /// it at once.
    /// </summary>
    static void Walk(ButtonControl key, float seconds)
    {
        key.Press();
        Host.Run(seconds);
        key.Release();
    }

    // Talks to the NPC; with a line: a line so beginning shows after the wait, then the dialogue runs out
    static void Talk(NPC npc, string line = null, float wait = 0f)
    {
        // Aims one unit above the NPC's feet.
        Use(npc.transform.position + Vector3.up);
        if (line == null) return;
        Host.Run(wait);
        // After the first line is checked, time runs in .1 s steps until the DialogueManager's
        // queue empties, then one more frame.
        Assert.StartsWith(line, Line());
        while (Find<DialogueManager>().IsQueueOccupied) Host.Step(.1f);
        Host.Step();
    }

    static string Line() => Find<DialogueManager>().textDisplay.text;

    /// <summary>
    /// A plain text match on one boolean entry; any other type or value gives false, and a missing
    /// file makes File.ReadAllText throw.
    /// </summary>
    static bool Saved(string name) => File.ReadAllText("Save/Progression.xml").Contains($"name=\"{name}\" type=\"System.Boolean\" value=\"True\"");

    // Runs frames until the condition holds, a minute at most
    static void Until(Func<bool> condition)
    {
        // At most 3600 frames; checking the condition again after the loop fails the test if the
        // limit ran out.
        for (int i = 0; i < 3600 && !condition(); i++) Host.Step();
        Assert.True(condition());
    }

    // Caught: the player's animation plays, and at its end the NPC loads the next scene
    static void Caught(string animation, NPC npc, string scene)
    {
        Assert.True(Player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(animation));
        // NextScene is called directly instead of waiting for the animation's end; 2.5 s later the
        // named scene must be active.
        npc.NextScene();
        Host.Run(2.5f);
        Assert.Equal(scene, ActiveScene);
    }

    #endregion
}
