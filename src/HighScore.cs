/*
 * Holds one finished game's score, its UTC Unix-second time and the player's name, and orders
 * scores for a ranking.
 */
using System;
using System.Security.Cryptography;
using UnityEngine.Networking;
using UnityEngine.Analytics;

// Utility Classes ----

[Serializable]
public struct HighScore
{
    public int score;
    public int time;
    public string name;
    public bool self;

    public HighScore(string name, int score)
    {
        this.score = score;
        this.time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        this.name = name;
        this.self = true;
    }

    /// <summary>
    /// Higher scores come first; equal scores put the later time first, so two scores of 120 at
    /// times 500 and 600 order as 600, then 500.
    /// </summary>
    public static int Compare(HighScore a, HighScore b)
    {
        if (a.score > b.score)
        {
            return -1;
        }
        else if (a.score == b.score)
        {
            if (a.time > b.time)
            {
                return -1;
            }
            else if (a.time == b.time)
            {
                return 0;
            }
            else 
            {
                return 1;
            }
        }

        return 1;
    }
}
