// Stand-in for the Unity engine (not the real engine): Social and UnityEngine.SocialPlatforms. The sign-in and
// leaderboard service is a plain stand-in: the local player signs in at once, and boards, player names and
// achievements live in persistentDataPath/social.json, so other players' entries can be put there by hand:
// {"Users":{"id":"name"},"Boards":{"boardId":{"userId":1234}},"Achievements":["id"]}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine.SocialPlatforms
{
    public enum UserScope { Global, FriendsOnly }
    public enum TimeScope { AllTime }

    public struct Range
    {
        public int from;
        public int count;
    }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IScore
    {
        string userID { get; }
        long value { get; }
        int rank { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        UserScope userScope { set; }
        Range range { set; }
        TimeScope timeScope { set; }
        IScore[] scores { get; }
        IScore localUserScore { get; }
        void LoadScores(Action<bool> callback);
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    class GameCenterPlatform { }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile : IUserProfile
    {
        public string userName { get; internal set; }
        public string id { get; internal set; }
    }

    public class LocalUser : UserProfile, ILocalUser
    {
        public bool authenticated { get; internal set; }
        public void Authenticate(Action<bool> callback) { authenticated = true; callback(true); }
    }

    public class Score : IScore
    {
        public string userID { get; internal set; }
        public long value { get; internal set; }
        public int rank { get; internal set; }
    }

    // Ranks the kept scores of board `id`, highest first from rank 1. Every kept player counts as a friend, so
    // FriendsOnly gives the same list; no dates are kept, so every time scope sees all scores.
    public class Leaderboard : ILeaderboard
    {
        public string id { get; set; }
        public UserScope userScope { get; set; }
        public Range range { get; set; }
        public TimeScope timeScope { get; set; }
        public IScore[] scores { get; private set; } = new IScore[0];
        public IScore localUserScore { get; private set; }

        public void LoadScores(Action<bool> callback)
        {
            var me = Social.localUser;
            var ranked = new Score[0];
            if (me.authenticated && Social.Store.Boards.TryGetValue(id, out var board))
                ranked = board.OrderByDescending(e => e.Value).ThenBy(e => e.Key, StringComparer.Ordinal)
                    .Select((e, i) => new Score { userID = e.Key, value = e.Value, rank = i + 1 }).ToArray();
            // A board whose range was never set has from 0 and count 0, so Take(0) leaves scores
            // empty, unlike Unity's Leaderboard, which starts with a range of 1 to 10.
            scores = ranked.Skip(range.from - 1).Take(range.count).ToArray();
            localUserScore = ranked.FirstOrDefault(s => s.userID == me.id) ?? new Score { userID = me.id };
            callback(me.authenticated);
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        internal class SocialStore
        {
            public Dictionary<string, string> Users = new Dictionary<string, string>();
            public Dictionary<string, Dictionary<string, long>> Boards = new Dictionary<string, Dictionary<string, long>>();
            public List<string> Achievements = new List<string>();
        }

        static readonly LocalUser user = new LocalUser { id = "local-player", userName = "You" };
        static string loadedPath;
        static SocialStore store;

        public static ILocalUser localUser { get { return user; } }

        // Loaded on first use and again whenever persistentDataPath points somewhere else.
        internal static SocialStore Store
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "social.json");
                if (path != loadedPath)
                {
                    loadedPath = path;
                    store = File.Exists(path) ? JsonConvert.DeserializeObject<SocialStore>(File.ReadAllText(path)) : new SocialStore();
                }
                return store;
            }
        }

        static void Save()
        {
            var json = JsonConvert.SerializeObject(Store, Formatting.Indented);
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            File.WriteAllText(loadedPath, json);
        }

        internal static void SignOut() { user.authenticated = false; }

        internal static string UserName(string id)
        {
            return Store.Users.TryGetValue(id, out var name) ? name : id == user.id ? user.userName : id;
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!user.authenticated) { callback(false); return; }
            if (!Store.Boards.TryGetValue(board, out var entries)) Store.Boards[board] = entries = new Dictionary<string, long>();
            if (!entries.TryGetValue(user.id, out var best) || score > best) entries[user.id] = score;
            Store.Users[user.id] = user.userName;
            Save();
            Debug.Log("Social: " + user.userName + " reported score " + score + " to " + board + " (best " + entries[user.id] + ")");
            callback(true);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!user.authenticated) { callback(false); return; }
            // The progress value is only logged: any report, even of 0, keeps the achievement id
            // and stores no percentage, unlike Unity's achievements, which keep a
            // percentCompleted.
            if (!Store.Achievements.Contains(achievementID)) Store.Achievements.Add(achievementID);
            Save();
            Debug.Log("Social: " + user.userName + " reported achievement " + achievementID + " (" + progress + "%)");
            callback(true);
        }

        public static ILeaderboard CreateLeaderboard() { return new Leaderboard(); }

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            callback(userIDs.Select(id => (IUserProfile)new UserProfile { id = id, userName = UserName(id) }).ToArray());
        }
    }
}
