// Plain stand-in for Steamworks.NET's sign-in: the local player's Steam id, derived from the Social stand-in's user id.
using UnityEngine;

namespace Steamworks
{
    public struct AccountID_t
    {
        public uint m_AccountID;
    }

    public struct CSteamID
    {
        public AccountID_t GetAccountID() { return new AccountID_t { m_AccountID = (uint)Animator.StringToHash(Social.localUser.id) }; }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() { return new CSteamID(); }
    }
}
