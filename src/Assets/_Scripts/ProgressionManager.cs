/*
 * Holds the player's progress in static fields, so any script can read or change it without a
 * reference, and stores it in the Progression save. MStart resets the area list and the keycards,
 * loads the save, records the current scene as an unlocked area and removes the meds1 and meds2
 * pickups already taken. Keycards, newspapers and golden toilets are bit masks. Each Obtain method
 * sets bits and saves at once through the static Save, which needs the instance that MAwake sets.
 * IsAreaComplete judges areas from these fields and unlocks Steam achievements along the way,
 * while Save and Load map the fields to a nested SaveTree and back.
 */
using System.Collections.Generic;
using Steamworks;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ProgressionManager : Manager, ISavable, ILoadable
{
    /// <summary>
    /// Set in MAwake; the static Save passes it to SaveManager, so saving needs a
    /// ProgressionManager that has woken.
    /// </summary>
    private static ProgressionManager instance;

    /// <summary>
    /// MenuManager sets this to 1 when a game starts through StartGameExploration; otherwise it
    /// stays 0 unless a save sets it.
    /// </summary>
    public static int gameMode;

    /// <summary>
    /// MUpdate counts this in scaled time, so it stands still while Time.timeScale is 0.
    /// </summary>
    public static float secondsPlayed;

    /// <summary>
    /// Starts at 1 and grows only through UseLoophole or a loaded value.
    /// </summary>
    public static int loopholesUsed = 1;

    /// <summary>
    /// Names of scenes the player has entered. IsAreaComplete checks membership, and the save
    /// stores each one as a branch name.
    /// </summary>
    public static List<string> unlockedAreas = new();

    /// <summary>
    /// Bit mask of Keycard.KeycardType values; HasKeycard requires every bit of a type to be set.
    /// </summary>
    public static int keycardsInPosession;

    /// <summary>
    /// Bit mask of Newspaper.NewspaperType values; GetNumObtainedNewspapers counts only its ten
    /// lowest bits.
    /// </summary>
    public static int newspapersInPosession;

    /// <summary>
    /// A plain count, separate from the possession mask.
    /// </summary>
    public static int newspapersInserted;

    public static bool toiletPatientHasWater;

    public static bool toiletPatientHasWatch;

    public static bool toiletPatientInPool;

    public static bool soupWasSeasoned;

    public static bool crownWasObtained;

    public static bool dokhuHasGregory;

    public static bool pedestalUnlocked;

    public static bool playerKnowsAboutDokhusBirthday;

    public static bool dokhuHasCrown;

    /// <summary>
    /// True only when both meds flags are set.
    /// </summary>
    public static bool PlayerHasBothMeds { get { return playerHasMeds1 && playerHasMeds2; } }

    public static bool playerHasMeds1;

    public static bool playerHasMeds2;

    /// <summary>
    /// Starts true, and only a loaded save changes it here.
    /// </summary>
    public static bool trashCollectorAlive = true;

    public static int trashCollectorOptionalDialogue = 0; // What dialogue has currently been triggered by the player

    public static bool fuckedRandolphDead;

    /// <summary>
    /// Bit mask of GoldenToilet.GoldenToiletType values; only its three lowest bits are counted.
    /// </summary>
    public static int goldenToiletsInPosession;

    /// <summary>
    /// Scene pickups that MStart destroys when the matching flag is already set; either one may be
    /// left unassigned.
    /// </summary>
    public GameObject meds1;
    public GameObject meds2;

    protected override void MAwake()
    {
        instance = this;
    }

    protected override void MStart()
    {
        // The list must be emptied before loading because ILoadable.Load appends to it. Keycards
        // fall back to 0 when no save exists, and the other statics keep their values until the
        // save overwrites them.
        unlockedAreas.Clear();
        keycardsInPosession = 0;
        SaveManager.Load(this, "Progression", "", false);

        // Entering a scene that is not yet recorded adds it and saves at once, so the visit is
        // kept even if no later save happens.
        if (!unlockedAreas.Contains(SceneManager.GetActiveScene().name))
        {
            unlockedAreas.Add(SceneManager.GetActiveScene().name);
            SaveManager.Save(this, "");
        }

        // Unity's boolean test on an object is false when it is unassigned or destroyed, so a
        // missing reference is skipped.
        if (playerHasMeds1 && meds1) Destroy(meds1);
        if (playerHasMeds2 && meds2) Destroy(meds2);
    }

    protected override void MUpdate()
    {
        secondsPlayed += Time.deltaTime;
    }

    public static void ObtainKeycard(Keycard.KeycardType keycardType)
    {
        // OR sets the type's bits and leaves the others alone, so picking up the same keycard
        // twice changes nothing.
        keycardsInPosession |= (int)keycardType;
        Save();
    }

    public static bool HasKeycard(Keycard.KeycardType keycardType)
    {
        // All of the type's bits must be set. With a mask of 0b0101 and a type of 0b0100, the AND
        // gives 0b0100 and the result is true; a type of 0 always counts as held.
        return (keycardsInPosession & (int)keycardType) == (int)keycardType;
    }

    public static void ObtainNewspaper(Newspaper.NewspaperType newspaperType)
    {
        newspapersInPosession |= (int)newspaperType;
        Save();
    }

    public static bool HasNewspaper(Newspaper.NewspaperType newspaperType)
    {
        return (newspapersInPosession & (int)newspaperType) == (int)newspaperType;
    }

    public static int GetNumObtainedNewspapers()
    {
        int v = 0;
        // Counts set bits 0 to 9. For a mask of 0b1011 the loop finds bits 0, 1 and 3 and returns
        // 3.
        for (int i = 0; i < 10; i++)
        {
            if ((newspapersInPosession & (1 << i)) == (1 << i)) v++;
        }
        return v;
    }

    public static void InsertNewspaper()
    {
        // Only the count changes; the possession mask keeps the inserted newspaper's bit.
        newspapersInserted++;
        Save();
    }

    [DevConsole.Binding("Save")]
    public static void Save()
    {
        SaveManager.Save(instance, "");
    }

    public void ObtainMeds1()
    {
        playerHasMeds1 = true;
        Save();
    }

    public void ObtainMeds2()
    {
        playerHasMeds2 = true;
        Save();
    }

    public void LearnDokhusBirthday()
    {
        playerKnowsAboutDokhusBirthday = true;
        Save();
    }

    public static void UseLoophole()
    {
        loopholesUsed++;
        Save();
    }

    public static void ObtainGoldenToilet(GoldenToilet.GoldenToiletType goldenToiletType)
    {
        goldenToiletsInPosession |= (int)goldenToiletType;
        Save();
    }

    public static bool HasGoldenToilet(GoldenToilet.GoldenToiletType goldenToiletType)
    {
        return (goldenToiletsInPosession & (int)goldenToiletType) == (int)goldenToiletType;
    }

    public static int GetNumObtainedGoldenToilets()
    {
        int v = 0;
        // Only bits 0 to 2 are checked, so a mask of 0b1110 counts 2.
        for (int i = 0; i < 3; i++)
        {
            if ((goldenToiletsInPosession & (1 << i)) == (1 << i)) v++;
        }
        return v;
    }

    public static bool IsAreaComplete(string area)
    {
        // The cases from OfficeArea to Bathhouse unlock their achievement each time they find the
        // area complete, and UnlockAchievement leaves an achievement that is already earned alone.
        // The later cases return their condition without an achievement, and an unknown name gives
        // false.
        switch (area)
        {
            case "OfficeArea":
                if (unlockedAreas.Contains("Sickward") &&
                HasNewspaper(Newspaper.NewspaperType.Office_Sickroom) &&
                HasNewspaper(Newspaper.NewspaperType.Office_Prison))
                {
                    UnlockAchievement("RANDOLPHS_OFFICE");
                    return true;
                }
                break;
            case "Sickward":
                // Completion here depends on the other areas having been entered, not on those
                // areas being complete.
                if (unlockedAreas.Contains("ElectroshockWard") &&
                unlockedAreas.Contains("Courtyard") &&
                unlockedAreas.Contains("Cafeteria") &&
                toiletPatientHasWater)
                {
                    UnlockAchievement("THE_SICKWARD");
                    return true;
                }
                break;
            case "ElectroshockWard":
                if (HasKeycard(Keycard.KeycardType.Yellow) &&
                HasNewspaper(Newspaper.NewspaperType.ElectroshockWard_Sickroom) &&
                HasNewspaper(Newspaper.NewspaperType.ElectroshockWard_Prison))
                {
                    UnlockAchievement("THE_ELECTROSHOCK_WARD");
                    return true;
                }
                break;
            case "Cafeteria":
                if (HasNewspaper(Newspaper.NewspaperType.Cafeteria_Backyard_Unseasoned) &&
                HasNewspaper(Newspaper.NewspaperType.Cafeteria_Sickroom))
                {
                    UnlockAchievement("THE_CAFETERIA");
                    return true;
                }
                break;
            case "Courtyard":
                if (unlockedAreas.Contains("Attic") && 
                unlockedAreas.Contains("Bathhouse") && 
                unlockedAreas.Contains("GeniusLoci") && 
                toiletPatientHasWatch)
                {
                    UnlockAchievement("THE_COURTYARD");
                    return true;
                }
                break;
            case "Attic":
                if (unlockedAreas.Contains("HausersLibrary") && dokhuHasGregory)
                {
                    UnlockAchievement("THE_ATTIC");
                    return true;
                }
                break;
            case "HausersLibrary":
                if (HasKeycard(Keycard.KeycardType.Red))
                {
                    UnlockAchievement("HAUSERS_LIBRARY");
                    return true;
                }
                break;
            case "Bathhouse":
                if (unlockedAreas.Contains("Bathhouse_Cleaner") && unlockedAreas.Contains("Bathhouse_Shower") &&
                HasKeycard(Keycard.KeycardType.Purple) &&
                HasNewspaper(Newspaper.NewspaperType.Bathhouse_NightmareI) &&
                HasNewspaper(Newspaper.NewspaperType.Bathhouse_NightmareII) &&
                HasNewspaper(Newspaper.NewspaperType.Bathhouse_Prison))
                {
                    UnlockAchievement("THE_BATHHOUSE");
                    return true;
                }
                break;
            case "GeniusLoci":
                return unlockedAreas.Contains("PatientHall");
            case "PatientHall":
                // Equal to PlayerHasBothMeds plus a visit to Park.
                return playerHasMeds1 && playerHasMeds2 && unlockedAreas.Contains("Park");
            case "OldWard":
                return playerHasMeds1;
            case "Trashyard":
                return playerHasMeds2;
            case "Park":
                return unlockedAreas.Contains("DentalFacility");
            case "DentalFacility":
                return fuckedRandolphDead;
        }
        return false;
    }

    public static void CheckForBirthdays()
    {
        // Both conditions must hold; the achievement is unlocked without a save.
        if (soupWasSeasoned && dokhuHasCrown) UnlockAchievement("BIRTHDAY_BOYS");
    }

    public static void UnlockAchievement(string key)
    {

        try // Steamworks is buggy and might return an exception if the game doesn't launch through Steam
        {
            // GetAchievement returns false when the stat can't be read, and then nothing is set.
            // StoreStats follows SetAchievement so that the change is sent to Steam.
            if (SteamUserStats.GetAchievement(key, out bool achieved))
            {
                if (!achieved)
                {
                    SteamUserStats.SetAchievement(key);
                    SteamUserStats.StoreStats();
                }
            }
        }
        catch (Exception) { }
    }

    bool ISavable.Save(out SaveTree tree, out string name)
    {
        tree = new();
        name = "Progression";
        tree.AddBranch(new("GameMode", gameMode));
        // Group branches carry a null value, so they are written with no type and read back as
        // null.
        SaveTreeBranch unlockedAreasBranch = tree.AddBranch(new("UnlockedAreas", null));
        foreach (string area in unlockedAreas)
        {
            // Each area is a child branch named after it, with the value true; Load reads only the
            // names.
            unlockedAreasBranch.AddBranch(new(area, true));
        }
        // The float, int and bool values written here come back as the same types because their
        // type names are saved with them, and the casts in Load rely on this.
        tree.AddBranch(new("SecondsPlayed", secondsPlayed));
        tree.AddBranch(new("LoopholesUsed", loopholesUsed));
        tree.AddBranch(new("ObtainedKeycards", keycardsInPosession));
        tree.AddBranch(new("ObtainedNewspapers", newspapersInPosession));
        tree.AddBranch(new("InsertedNewspapers", newspapersInserted));
        SaveTreeBranch toiletPatientBranch = tree.AddBranch(new("ToiletPatient", null));
        toiletPatientBranch.AddBranch(new("HasWater", toiletPatientHasWater));
        toiletPatientBranch.AddBranch(new("HasWatch", toiletPatientHasWatch));
        toiletPatientBranch.AddBranch(new("InPool", toiletPatientInPool));
        SaveTreeBranch birthdayPatientBranch = tree.AddBranch(new("BirthdayPatient", null));
        birthdayPatientBranch.AddBranch(new("SoupWasSeasoned", soupWasSeasoned));
        birthdayPatientBranch.AddBranch(new("CrownWasObtained", crownWasObtained));
        SaveTreeBranch dokhuBranch = tree.AddBranch(new("Dokhu", null));
        dokhuBranch.AddBranch(new("HasGregory", dokhuHasGregory));
        dokhuBranch.AddBranch(new("PlayerKnowsAboutBirthday", playerKnowsAboutDokhusBirthday));
        dokhuBranch.AddBranch(new("HasCrown", dokhuHasCrown));
        tree.AddBranch(new("PedestalUnlocked", pedestalUnlocked));
        SaveTreeBranch heleneBranch = tree.AddBranch(new("Helene", null));
        heleneBranch.AddBranch(new("PlayerHasMeds1", playerHasMeds1));
        heleneBranch.AddBranch(new("PlayerHasMeds2", playerHasMeds2));
        SaveTreeBranch trashCollectorBranch = tree.AddBranch(new("TrashCollector", null));
        trashCollectorBranch.AddBranch(new("IsAlive", trashCollectorAlive));
        trashCollectorBranch.AddBranch(new("OptionalDialogue", trashCollectorOptionalDialogue));
        tree.AddBranch(new("FuckedRandolph", null)).AddBranch(new("Dead", fuckedRandolphDead));
        tree.AddBranch(new("ObtainedGoldenToilets", goldenToiletsInPosession));

        // Always true, so every call writes the file.
        return true;
    }

    void ILoadable.Load(in SaveTree tree)
    {
        // Every key is optional: a missing branch leaves that field at its current value.
        if (tree.GetBranch("GameMode", out SaveTreeBranch gameModeBranch))
        {
            // A value of another type than the cast expects throws InvalidCastException, and the
            // fields after it are not read.
            gameMode = (int)gameModeBranch.value;
        }
        if (tree.GetBranch("UnlockedAreas", out SaveTreeBranch unlockedAreasBranch))
        {
            foreach (var area in unlockedAreasBranch.GetBranches())
            {
                // Appends without clearing or checking for duplicates, which is why MStart empties
                // the list before loading.
                unlockedAreas.Add(area.name);
            }
        }
        if (tree.GetBranch("SecondsPlayed", out SaveTreeBranch secondsPlayedBranch))
        {
            secondsPlayed = (float)secondsPlayedBranch.value;
        }
        if (tree.GetBranch("LoopholesUsed", out SaveTreeBranch loopholesUsedBranch))
        {
            loopholesUsed = (int)loopholesUsedBranch.value;
        }
        if (tree.GetBranch("ObtainedKeycards", out SaveTreeBranch obtainedKeycardsBranch))
        {
            keycardsInPosession = (int)obtainedKeycardsBranch.value;
        }
        if (tree.GetBranch("ObtainedNewspapers", out SaveTreeBranch obtainedNewspapersBranch))
        {
            newspapersInPosession = (int)obtainedNewspapersBranch.value;
        }
        if (tree.GetBranch("InsertedNewspapers", out SaveTreeBranch insertedNewspapersBranch))
        {
            newspapersInserted = (int)insertedNewspapersBranch.value;
        }
        // Nested groups are read the same way; a missing group or child keeps the old value.
        if (tree.GetBranch("ToiletPatient", out SaveTreeBranch toiletPatientBranch))
        {
            if (toiletPatientBranch.GetBranch("HasWater", out SaveTreeBranch toiletPatientHasWaterBranch))
            {
                toiletPatientHasWater = (bool)toiletPatientHasWaterBranch.value;
            }
            if (toiletPatientBranch.GetBranch("HasWatch", out SaveTreeBranch toiletPatientHasWatchBranch))
            {
                toiletPatientHasWatch = (bool)toiletPatientHasWatchBranch.value;
            }
            if (toiletPatientBranch.GetBranch("InPool", out SaveTreeBranch toiletPatientInPoolBranch))
            {
                toiletPatientInPool = (bool)toiletPatientInPoolBranch.value;
            }
        }
        if (tree.GetBranch("BirthdayPatient", out SaveTreeBranch birthdayPatientBranch))
        {
            if (birthdayPatientBranch.GetBranch("SoupWasSeasoned", out SaveTreeBranch soupWasSeasonedBranch))
            {
                soupWasSeasoned = (bool)soupWasSeasonedBranch.value;
            }
            if (birthdayPatientBranch.GetBranch("CrownWasObtained", out SaveTreeBranch crownWasObtainedBranch))
            {
                crownWasObtained = (bool)crownWasObtainedBranch.value;
            }
        }
        if (tree.GetBranch("Dokhu", out SaveTreeBranch dokhuBranch))
        {
            if (dokhuBranch.GetBranch("HasGregory", out SaveTreeBranch dokhuHasGregoryBranch))
            {
                dokhuHasGregory = (bool)dokhuHasGregoryBranch.value;
            }
            if (dokhuBranch.GetBranch("PlayerKnowsAboutBirthday", out SaveTreeBranch playerKnowsAboutDokhusBirthdayBranch))
            {
                playerKnowsAboutDokhusBirthday = (bool)playerKnowsAboutDokhusBirthdayBranch.value;
            }
            if (dokhuBranch.GetBranch("HasCrown", out SaveTreeBranch dokhuHasCrownBranch))
            {
                dokhuHasCrown = (bool)dokhuHasCrownBranch.value;
            }
        }
        if (tree.GetBranch("PedestalUnlocked", out SaveTreeBranch pedestalUnlockedBranch))
        {
            pedestalUnlocked = (bool)pedestalUnlockedBranch.value;
        }
        if (tree.GetBranch("Helene", out SaveTreeBranch heleneBranch))
        {
            if (heleneBranch.GetBranch("PlayerHasMeds1", out SaveTreeBranch playerHasMeds1Branch))
            {
                playerHasMeds1 = (bool)playerHasMeds1Branch.value;
            }
            if (heleneBranch.GetBranch("PlayerHasMeds2", out SaveTreeBranch playerHasMeds2Branch))
            {
                playerHasMeds2 = (bool)playerHasMeds2Branch.value;
            }
        }
        if (tree.GetBranch("TrashCollector", out SaveTreeBranch trashCollectorBranch))
        {
            if (trashCollectorBranch.GetBranch("IsAlive", out SaveTreeBranch trashCollectorAliveBranch))
            {
                trashCollectorAlive = (bool)trashCollectorAliveBranch.value;
            }
            if (trashCollectorBranch.GetBranch("OptionalDialogue", out SaveTreeBranch trashCollectorOptionalDialogueBranch))
            {
                trashCollectorOptionalDialogue = (int)trashCollectorOptionalDialogueBranch.value;
            }
        }
        if (tree.GetBranch("FuckedRandolph", out SaveTreeBranch fuckedRandolphBranch))
        {
            if (fuckedRandolphBranch.GetBranch("Dead", out SaveTreeBranch fuckedRandolphDeadBranch))
            {
                fuckedRandolphDead = (bool)fuckedRandolphDeadBranch.value;
            }
        }
        if (tree.GetBranch("ObtainedGoldenToilets", out SaveTreeBranch obtainedGoldenToiletsBranch))
        {
            goldenToiletsInPosession = (int)obtainedGoldenToiletsBranch.value;
        }
    }
}
