/*
 * Menu-creatable asset pairing an environment name with its ambience clip.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AmbienceProfile", menuName = "AmbienceProfile", order = 0)]
public class AmbienceProfile : ScriptableObject
{
    public string environmentName;
    public AudioClip ambience;
}
