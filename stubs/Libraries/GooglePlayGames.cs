// Plain stand-in for the Google Play Games plugin: its screens print what the Social stand-in holds.
using System.Linq;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform instance;
        public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }
        public static PlayGamesPlatform Activate() { return Instance; }

        /// <summary>
        /// Logs the achievement list to the console, where the real plugin opens the achievements
        /// screen.
        /// </summary>
        public void ShowAchievementsUI()
        {
            Debug.Log("Achievements: " + (Social.Store.Achievements.Any() ? string.Join(", ", Social.Store.Achievements) : "none"));
        }

        public void ShowLeaderboardUI()
        {
            if (!Social.Store.Boards.Any()) Debug.Log("Leaderboards: none");
            foreach (var board in Social.Store.Boards)
                Debug.Log("Leaderboard " + board.Key + ": " + string.Join(", ", board.Value.OrderByDescending(e => e.Value)
                    .Select((e, i) => (i + 1) + ". " + Social.UserName(e.Key) + " " + e.Value)));
        }

        public void SignOut() { Social.SignOut(); }
    }
}
