/*
 * Scatters the spice pickups at start. A random half of them goes to random pantry spawn points
 * and the rest goes to freezer spawn points, each with a random yaw. The spice types that land in
 * each place are recorded, and BirthdayPatient then gets a three-spice recipe drawn from those
 * records. Spawn points are removed once used, so no two spices share a point, and the inspector
 * lists spices, pantrySpawnpoints and freezerSpawnpoints are emptied or shortened along the way.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpiceDistributer : MonoBehaviour {

    /// <summary>
    /// Spice types placed in each location; GetRecipe removes entries as it picks them.
    /// </summary>
    private List<SpicePickup.SpiceType> spicesInPantry = new List<SpicePickup.SpiceType>();
    private List<SpicePickup.SpiceType> spicesInFreezer = new List<SpicePickup.SpiceType>();

    public List<Transform> pantrySpawnpoints;
    public List<Transform> freezerSpawnpoints;

    public List<SpicePickup> spices;
    public BirthdayPatient birthdayPatient;

    private void Start() {
        // Integer division: with 6 spices half is 3 and the pantry gets 3; with 5 spices half is
        // 2, so the pantry gets 3 and the freezer gets 2.
        int half = spices.Count / 2;
        // Needs at least as many pantry spawn points as spices sent there, otherwise the index
        // into an emptied list fails.
        while (spices.Count > half) {
            int spicesRandom = Random.Range(0, spices.Count);
            int spawnpointsIndex = Random.Range(0, pantrySpawnpoints.Count);
            spices[spicesRandom].transform.position = pantrySpawnpoints[spawnpointsIndex].position;
            spices[spicesRandom].transform.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
            spicesInPantry.Add(spices[spicesRandom].spiceType);
            spices.RemoveAt(spicesRandom);
            pantrySpawnpoints.RemoveAt(spawnpointsIndex);
        }
        while (spices.Count > 0) {
            int spicesRandom = Random.Range(0, spices.Count);
            int spawnpointsIndex = Random.Range(0, freezerSpawnpoints.Count);
            spices[spicesRandom].transform.position = freezerSpawnpoints[spawnpointsIndex].position;
            spices[spicesRandom].transform.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
            spicesInFreezer.Add(spices[spicesRandom].spiceType);
            spices.RemoveAt(spicesRandom);
            freezerSpawnpoints.RemoveAt(spawnpointsIndex);
        }

        birthdayPatient.recipe = GetRecipe();
    }

    /// <summary>
    /// Picks without replacement at even odds, either two from the pantry and one from the freezer
    /// or one and two, so both lists need at least two entries; a second call draws from what is
    /// left.
    /// </summary>
    public SpicePickup.SpiceType[] GetRecipe() {
        SpicePickup.SpiceType[] recipe = new SpicePickup.SpiceType[3];
        int random = 0;

        if (Random.Range(0, 2) == 0) {
            random = Random.Range(0, spicesInPantry.Count);
            recipe[0] = spicesInPantry[random];
            spicesInPantry.RemoveAt(random);
            
            random = Random.Range(0, spicesInPantry.Count);
            recipe[1] = spicesInPantry[random];
            spicesInPantry.RemoveAt(random);
            
            random = Random.Range(0, spicesInFreezer.Count);
            recipe[2] = spicesInFreezer[random];
            spicesInFreezer.RemoveAt(random);
        }
        else {
            random = Random.Range(0, spicesInPantry.Count);
            recipe[0] = spicesInPantry[random];
            spicesInPantry.RemoveAt(random);
            
            random = Random.Range(0, spicesInFreezer.Count);
            recipe[1] = spicesInFreezer[random];
            spicesInFreezer.RemoveAt(random);
            
            random = Random.Range(0, spicesInFreezer.Count);
            recipe[2] = spicesInFreezer[random];
            spicesInFreezer.RemoveAt(random);
        }
        return recipe;
    }
}
