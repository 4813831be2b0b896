/*
 * An asset holding a set of clips, and Get returns one at random.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AudioClipCollection", menuName = "AudioClipCollection", order = 0)]
public class AudioClipCollectionObject : ScriptableObject
{
    public AudioClip[] clips;

    public AudioClip Get()
    {
        return clips.GetRandom();
    }
}
