using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

public class NpcCourtyardToLibraryTests : GameTest
{
    public NpcCourtyardToLibraryTests() => Restart();

    [Fact]
    public void J28_CourtyardAndTrashyard()
    {
        // The trashyard: the trash collector drops from the pile, and the toilet patient waits for his watch
        ProgressionManager.toiletPatientHasWater = true;
        Load("Trashyard");
        PlayerController player = Find<PlayerController>();
        TrashCollector collector = Find<TrashCollector>();
        ToiletPatient_Yard patient = Find<ToiletPatient_Yard>();
        Trashcan trashcan = Find<Trashcan>();
        collector.Drop();
        collector.HitGround();
        collector.Idle();
        Host.Run(1.5f);
        Assert.Equal(TrashCollector.ProgressionStates.Asking1, collector.progressionStates);

        Talk(player, patient);
        Assert.Equal("Didn't expect me to be here, did you?", Line());
        RunOut();
        Talk(player, collector);
        Assert.Equal("Hnnggghhh", Line());
        RunOut();
        Interact(player, trashcan.transform.position);
        Assert.True(player.HasItem(GeneralPickup.PickupType.Trash));
        Talk(player, collector);
        Host.Run(5f);
        Assert.Equal("Oh yea, this is the shit!", Line());
        RunOut();
        Host.Run(6f);
        Assert.Equal("Would you look at that!", Line());
        Interact(player, collector.pocketWatch.transform.position);
        Assert.True(player.HasItem(GeneralPickup.PickupType.PocketWatch));
        Assert.Equal("Give Pocket Watch", ((IInteractable)patient).Prompt);
        Talk(player, patient);
        Assert.Equal("You found the watch!", Line());
        RunOut();

        // With the watch given, a trash tells the stories in order, one a visit
        string[] stories = { "Back for more, are ya?", "Ah, delightful!" };
        for (int i = 0; i < 2; i++)
        {
            if (i > 0)
            {
                Restart();
                Load("Trashyard");
                (player, collector, trashcan) = (Find<PlayerController>(), Find<TrashCollector>(), Find<Trashcan>());
            }
            Assert.True(ProgressionManager.toiletPatientHasWatch);
            Interact(player, trashcan.transform.position);
            Talk(player, collector);
            Host.Run(5f);
            Assert.Equal(stories[i], Line());
            RunOut();
            Assert.Equal(i + 1, ProgressionManager.trashCollectorOptionalDialogue);
        }
        Assert.True(Saved("HasWatch"));

        // The courtyard: the price, the key, then trash; glass is refused, the others take him to the ladder
        foreach (bool wanted in new[] { false, true })
        {
            File.Delete("Save/Progression.xml");
            Restart();
            Load("Courtyard");
            player = Find<PlayerController>();
            TrashCollector_Courtyard courtyard = Find<TrashCollector_Courtyard>();
            Talk(player, courtyard);
            Assert.Equal("Oh, it's you again.", Line());
            RunOut();
            Talk(player, courtyard);
            Assert.Equal("He, I knew you couldn't resist.", Line());
            RunOut();
            Interact(player, courtyard.keyInHand.transform.position);
            Assert.True(courtyard.keyInHand.GetComponent<Key>().obtained);
            if (!wanted)
            {
                Interact(player, Bins[2]);
                Talk(player, courtyard);
                Assert.Equal("That... is straight up glass?!", Line());
                RunOut();
                Assert.False(player.HasItem(GeneralPickup.PickupType.Trash));
                Assert.True(SteamUserStats.GetAchievement("CRUNCHY_WITH_A_SLICY_AFTERTASTE", out bool crunchy) && crunchy);
            }
            Interact(player, Bins[(int)courtyard.wantedTrash ^ (wanted ? 0 : 1)]);
            Talk(player, courtyard);
            Assert.Equal(wanted ? "Oh yea, this is it!" : "Hm, not quite what I requested, but I appreciate the effort.", Line());
            RunOut();

            // He walks to the ladder, the player climbs up and takes the meds
            Host.Run(3f);
            Assert.Equal(TrashCollector_Courtyard.ProgressionStates.Waiting4, courtyard.progressionStates);
            Keyboard.current.wKey.Press();
            Host.Run(1.4f);
            Keyboard.current.wKey.Release();
            Talk(player, courtyard);
            Host.Run(5f);
            Assert.Equal("Good luck!", Line());
            Interact(player, new Vector3(0f, .5f, 16f));
            Host.Step();
            Assert.Equal(wanted, courtyard == null);
            Assert.Equal(wanted, Saved("IsAlive"));
            Assert.True(Saved("PlayerHasMeds1"));
        }
    }

    [Fact]
    public void J29_Bathhouse()
    {
        // Wolfram welcomes the player, who undresses at the locker and hears of the showers
        ProgressionManager.toiletPatientHasWatch = true;
        Load("Bathhouse");
        PlayerController player = Find<PlayerController>();
        Wolfram wolfram = Find<Wolfram>();
        PatientSwimmer swimmer = Find<PatientSwimmer>();
        ToiletPatient_Bathhouse toiletPatient = Find<ToiletPatient_Bathhouse>();
        Talk(player, wolfram);
        Assert.Equal("Good day!", Line());
        RunOut();
        Assert.True(wolfram.changingRoomDoors[0].isInteractable);
        Interact(player, new Vector3(-2.5f, 1f, 0f));
        Assert.False(player.canMove);
        Host.Run(1.5f);
        Assert.True(player.canMove && wolfram.changingRoomExitDoors[0].isInteractable);
        Talk(player, wolfram);
        Assert.Equal("Alright, welcome to today's aqua therapy session, everybody!", Line());
        RunOut();

        // The patient showers and waits at the pool hall; the player showers; Wolfram goes to report
        Assert.Equal(PatientSwimmer.ProgressionStates.GoingToShower, swimmer.progressionStates);
        Until(() => swimmer.progressionStates == PatientSwimmer.ProgressionStates.Waiting2);
        Assert.Equal(20f, swimmer.transform.position.z, 0);
        Interact(player, new Vector3(0f, 1f, -2.5f));
        Talk(player, wolfram);
        Assert.Equal("What?", Line());
        RunOut();
        Until(() => wolfram.progressionStates == Wolfram.ProgressionStates.Reporting);
        Assert.False(wolfram.reportRoomDoor.locked);

        // The toilet patient runs to the pool and gives his thanks
        toiletPatient.RunAway();
        Until(() => toiletPatient.progressionStates == ToiletPatient_Bathhouse.ProgressionStates.Waiting2);
        Talk(player, toiletPatient);
        Assert.Equal("You made it!", Line());
        Assert.True(Saved("InPool"));
        RunOut();
        Assert.True(SteamUserStats.GetAchievement("THE_FINAL_DUMP", out bool dump) && dump);

        // The warp: the patients are gone and Wolfram hunts the player down
        wolfram.Warp();
        wolfram.WarpPlayerMonologue();
        Host.Step();
        Assert.Equal("What... was that?", Line());
        wolfram.WarpComplete();
        Until(() => wolfram.progressionStates == Wolfram.ProgressionStates.Overwhelm_Shower);
        Assert.True(swimmer == null);
        Caught(player, "WolframCatch", wolfram, "Bathhouse_Shower");
    }

    #region Scenes

    // The courtyard's bins of bio, plastic and glass trash
    static readonly Vector3[] Bins = { new Vector3(-2.5f, .5f, 0f), new Vector3(2.5f, .5f, 0f), new Vector3(0f, .5f, -2.5f) };

    static void Trashyard()
    {
        GameScenes.Base();
        TrashCollector collector = Npc<TrashCollector>(new Vector3(0f, 0f, 2.5f));
        collector.stoppingDistance = .5f;
        collector.patrolPoints = new[] { Point(collector.transform.position) };
        collector.trashPiles = new[] { Point(new Vector3(2.5f, 0f, 2.5f)) };
        collector.pocketWatch = Pickup(GeneralPickup.PickupType.PocketWatch, new Vector3(2f, .5f, 1f));
        collector.trashcans = new[] { Box<Trashcan>(new Vector3(0f, .5f, -2.5f)) };
        collector.trashcans[0].interactable = false;
        Npc<ToiletPatient_Yard>(new Vector3(-2.5f, 0f, 0f));
    }

    static void Courtyard()
    {
        GameScenes.Base();
        ProgressionManager progression = UnityEngine.Object.FindObjectOfType<ProgressionManager>();
        TrashCollector_Courtyard collector = Npc<TrashCollector_Courtyard>(new Vector3(0f, 0f, 2.5f));
        collector.stoppingDistance = .5f;
        collector.keyInHand = Box<Key>(new Vector3(0f, 1f, 1.7f)).gameObject;
        collector.keyInHand.AddComponent<MeshRenderer>();
        collector.keyInHand.SetActive(false);
        collector.keyInHand.GetComponent<Key>().onPickUp.AddListener(collector.WaitForTrash);
        UnityAction[] took = { collector.PlayerTookBioTrash, collector.PlayerTookPlasticTrash, collector.PlayerTookGlassTrash };
        for (int i = 0; i < 3; i++) Box<Trashcan>(Bins[i]).onTakeTrash.AddListener(took[i]);
        collector.ladderLocation = Point(new Vector3(0f, 0f, 10f));
        collector.feastingLocation = Point(Vector3.zero);
        collector.deathLocation = Point(new Vector3(5f, 0f, 5f));
        collector.ladderTrigger = Box<SmoothTeleportTrigger>(collector.ladderLocation.position);
        collector.ladderTrigger.GetComponent<BoxCollider>().isTrigger = true;
        collector.ladderTrigger.destination = Point(new Vector3(0f, 0f, 14f));
        collector.ladderTrigger.fader = GameScenes.Add<Image>("LadderFader");
        collector.ladderTrigger.onWarpEnd.AddListener(collector.PlayerHasClimbedUp);
        GeneralPickup meds = Box<GeneralPickup>(new Vector3(0f, .5f, 16f));
        meds.onPickUp.AddListener(progression.ObtainMeds1);
        meds.onPickUp.AddListener(collector.PlayerHasPickedUpMeds);
    }

    static void Bathhouse()
    {
        GameScenes.Base();
        Wolfram wolfram = Npc<Wolfram>(new Vector3(0f, 0f, 2.5f));
        wolfram.stoppingDistance = .5f;
        wolfram.changingRoomDoors = new[] { Door(new Vector3(-10f, 0f, 0f)) };
        wolfram.changingRoomExitDoors = new[] { Door(new Vector3(-10f, 0f, 5f)) };
        wolfram.changingRoomDoors[0].isInteractable = wolfram.changingRoomExitDoors[0].isInteractable = false;
        wolfram.reportRoomDoor = Door(new Vector3(10f, 0f, -10f), true);
        wolfram.poolHallDoor = Door(new Vector3(10f, 0f, 10f));
        wolfram.firstMeetingPosition = Point(new Vector3(2.5f, 0f, 0f));
        wolfram.reportPosition = Point(new Vector3(0f, 0f, -20f));
        wolfram.patrolPoints = new[] { Point(new Vector3(0f, 0f, -3f)) };
        Locker locker = Box<Locker>(new Vector3(-2.5f, 1f, 0f));
        locker.gameObject.AddComponent<AudioSource>().clip = GameScenes.Clip("Undress");
        locker.wolfram = wolfram;
        Shower(new Vector3(0f, 1f, -2.5f)).onInteractWorking.AddListener(wolfram.OnPlayerTakeShower);
        PatientSwimmer swimmer = Npc<PatientSwimmer>(new Vector3(-5f, 0f, 5f));
        swimmer.stoppingDistance = .5f;
        swimmer.shower = Shower(new Vector3(-10f, 1f, 10f));
        swimmer.shower.navmeshTarget = Point(new Vector3(-8f, 0f, 10f));
        swimmer.poolHallWaitingPosition = Point(new Vector3(0f, 0f, 20f));
        wolfram.patients = new[] { swimmer };
        Door poolDoor = Door(new Vector3(5f, 0f, 10f), true);
        ToiletPatient_Bathhouse toiletPatient = Npc<ToiletPatient_Bathhouse>(new Vector3(5f, 0f, 0f));
        toiletPatient.stoppingDistance = .5f;
        toiletPatient.poolDoor = poolDoor;
        toiletPatient.poolPosition = Point(new Vector3(5f, 0f, 20f));
        toiletPatient.inflatablePosition = Point(new Vector3(2.5f, 0f, 0f));
    }

    static void BathhouseCleaner()
    {
    }

    static void BathhouseShower()
    {
    }

    #endregion

    #region Helpers

    /// <summary>
    /// A new run of the game with its statics truly reset: on .NET 10, GameTest.NewRun's TypeInitializer.Invoke
    /// runs no initializer again, so the statics (Manager instances, progression) would last from one run to the next
    /// </summary>
    static void Restart()
    {
        NewRun();
        foreach (Type type in typeof(Manager).Assembly.GetTypes())
        {
            if (type.IsGenericTypeDefinition || type.Name.StartsWith("<")) continue;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            if (type.TypeInitializer == null) continue;
            DynamicMethod initializer = new DynamicMethod("Initialize", null, Type.EmptyTypes, type.Module, true);
            initializer.GetILGenerator().Emit(OpCodes.Call, type.TypeInitializer);
            initializer.GetILGenerator().Emit(OpCodes.Ret);
            initializer.Invoke(null, null);
        }
        Host.Scenes["Trashyard"] = Trashyard;
        Host.Scenes["Courtyard"] = Courtyard;
        Host.Scenes["Bathhouse"] = Bathhouse;
        Host.Scenes["Bathhouse_Cleaner"] = BathhouseCleaner;
        Host.Scenes["Bathhouse_Shower"] = BathhouseShower;
    }

    /// <summary>
    /// An NPC as its prefab holds it: standing on its feet, seeing everything, its clips, sources, effects and objects set
    /// </summary>
    static T Npc<T>(Vector3 position) where T : NPC
    {
        T npc = GameScenes.Character<T>(typeof(T).Name, position);
        npc.npcName = typeof(T).Name;
        npc.viewMask = ~0;
        npc.GetComponent<CharacterController>().center = Vector3.up;
        npc.head = Point(position + Vector3.up * 1.6f);
        npc.head.SetParent(npc.transform);
        Fill(npc);
        return npc;
    }

    static T Fill<T>(T component) where T : Component
    {
        foreach (FieldInfo field in component.GetType().GetFields())
        {
            if (field.GetValue(component) is UnityEngine.Object value && value != null) continue;
            Type type = field.FieldType;
            object filled = type == typeof(AudioClip) ? GameScenes.Clip(field.Name)
                : type == typeof(AudioClipCollectionObject) ? Clips(field.Name)
                : type == typeof(AudioSource) ? Source(component.transform)
                : type == typeof(ParticleSystem) ? GameScenes.Add<ParticleSystem>(field.Name, component.transform)
                : type == typeof(MeshRenderer) ? GameScenes.Add<MeshRenderer>(field.Name, component.transform)
                : type == typeof(PlayableDirector) ? GameScenes.Add<PlayableDirector>(field.Name, component.transform)
                : type == typeof(GameObject) ? new GameObject(field.Name)
                : null;
            if (filled != null) field.SetValue(component, filled);
        }
        return component;
    }

    static AudioClipCollectionObject Clips(string name)
    {
        AudioClipCollectionObject clips = ScriptableObject.CreateInstance<AudioClipCollectionObject>();
        clips.clips = new[] { GameScenes.Clip(name) };
        return clips;
    }

    static AudioSource Source(Transform parent)
    {
        AudioSource source = GameScenes.Add<AudioSource>("Source", parent);
        source.clip = GameScenes.Clip("Source");
        return source;
    }

    static Transform Point(Vector3 position)
    {
        Transform point = new GameObject("Point").transform;
        point.position = position;
        return point;
    }

    static T Box<T>(Vector3 position) where T : Component
    {
        T component = GameScenes.Add<T>(typeof(T).Name);
        component.transform.position = position;
        if (!component.GetComponent<BoxCollider>()) component.gameObject.AddComponent<BoxCollider>();
        return component;
    }

    static GameObject Pickup(GeneralPickup.PickupType type, Vector3 position)
    {
        GeneralPickup pickup = Box<GeneralPickup>(position);
        pickup.pickupType = type;
        pickup.gameObject.SetActive(false);
        return pickup.gameObject;
    }

    static bool Saved(string name) => File.ReadAllText("Save/Progression.xml").Contains($"name=\"{name}\" type=\"System.Boolean\" value=\"True\"");

    static Door Door(Vector3 position, bool locked = false)
    {
        Door door = Fill(GameScenes.Add<Door>("Door"));
        door.gameObject.AddComponent<AudioSource>();
        door.transform.position = position;
        door.locked = locked;
        return door;
    }

    static Shower Shower(Vector3 position) => Fill(Box<Shower>(position));

    /// <summary>
    /// Runs frames until the condition holds (at most a minute)
    /// </summary>
    static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 3600 && !condition(); i++) Host.Step();
        Assert.True(condition());
    }

    /// <summary>
    /// The player was caught: the animation plays, and at its end the NPC loads the next scene
    /// </summary>
    static void Caught(PlayerController player, string animation, NPC npc, string scene)
    {
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(animation));
        npc.NextScene();
        Host.Run(2.5f);
        Assert.Equal(scene, ActiveScene);
    }

    static void Talk(PlayerController player, NPC npc) => Interact(player, npc.transform.position + Vector3.up);

    static string Line() => Find<DialogueManager>().textDisplay.text;

    /// <summary>
    /// Lets the dialogue run out, line by line
    /// </summary>
    static void RunOut()
    {
        while (Find<DialogueManager>().IsQueueOccupied) Host.Step(.1f);
        Host.Step();
    }

    #endregion
}
