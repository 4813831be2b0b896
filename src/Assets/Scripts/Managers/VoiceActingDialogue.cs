/*
 * Holds a voice clip and its subtitle lines, each stamped with a normalized start time from 0 to 1
 * of the clip. DialogueManager's Talk multiplies the gap between consecutive stamps by the clip
 * length to get each line's display time: with stamps 0 and 0.4 on a 10 s clip, the first line
 * shows for 4 s and the last for 6 s.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "VoiceActingDialogue", menuName = "VoiceActingDialogue", order = 0)]
public class VoiceActingDialogue : ScriptableObject
{
    [System.Serializable]
    public class Subtitle
    {
        [Range(0, 1)]
        public float timestamp;
        public string line = string.Empty;

        public Subtitle(float timestamp, string line)
        {
            this.timestamp = timestamp;
            this.line = line;
        }
    }

    public AudioClip voiceActing;
    public List<Subtitle> subtitles = new List<Subtitle>();

    #region Methods

    /// <summary>
    /// Will insert a dialogue line at the timestamp. Returns the index of the line (-1 if failed)
    /// </summary>
    public int InsertLine(float timestamp)
    {
        if (subtitles.Count == 0)
        {
            subtitles.Add(new Subtitle(0, string.Empty));
            return 0;
        }
        // A timestamp before the first line inserts a new line stamped 0, not one stamped at the
        // requested time.
        if (subtitles.First().timestamp > timestamp)
        {
            subtitles.Insert(0, new Subtitle(0, string.Empty));
            return 0;
        }
        if (subtitles.Last().timestamp < timestamp)
        {
            subtitles.Add(new Subtitle(timestamp, string.Empty));
            return subtitles.Count - 1;
        }
        for (int i = 0; i < subtitles.Count - 1; i++)
        {
            if (GetTimestampAtIndex(i) < timestamp && GetTimestampAtIndex(i + 1) > timestamp)
            {
                subtitles.Insert(i + 1, new Subtitle(timestamp, string.Empty));
                return i + 1;
            }
        }

        // Reached when the timestamp equals an existing stamp, because both comparisons above are
        // strict.
        return -1;
    }

    public float GetTimestampAtIndex(int idx)
    {
        // Indices out of range clamp to the clip's start (0) below the list and its end (1) past
        // it.
        if (idx < 0)
        {
            return 0;
        }
        if (idx >= subtitles.Count)
        {
            return 1;
        }

        return subtitles[idx].timestamp;
    }

    #endregion
}
