/*
 * Holds one player's gamertag, score and level, with two shared comparers that order entries by
 * score, ascending or descending, for use with calls such as List.Sort.
 */
using System;
using System.Collections.Generic;

namespace CootieBug {
    public class HighScore {
        public string Gamertag { get; set; }
        public int Score { get; set; }
        public int Level { get; set; }

        public static SortAsc SORT_ASC = new SortAsc();
        public static SortDsc SORT_DSC = new SortDsc();

        public HighScore() { }

        public HighScore(string gamertag, int highScore, int level) {
            Gamertag = gamertag;
            Score = highScore;
            Level = level;
        }

        public class SortAsc : IComparer<HighScore> {
            /// <summary>
            /// Compares by Score only, so equal scores compare as 0, and List.Sort may leave them
            /// in either order.
            /// </summary>
            public int Compare(HighScore x, HighScore y) {
                return x.Score.CompareTo(y.Score);
            }
        }

        public class SortDsc : IComparer<HighScore> {
            public int Compare(HighScore x, HighScore y) {
                // Swapping x and y reverses the order, so the highest score sorts first.
                return y.Score.CompareTo(x.Score);
            }
        }
    }
}
