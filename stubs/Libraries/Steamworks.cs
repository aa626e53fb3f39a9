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
        // Individual public accounts: the account id in the low 32 bits.
        const ulong Individual = 76561197960265728UL;
        public ulong m_SteamID;
        public AccountID_t GetAccountID() { return new AccountID_t { m_AccountID = (uint)(m_SteamID - Individual) }; }
        internal static CSteamID Of(uint accountID) { return new CSteamID { m_SteamID = Individual + accountID }; }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() { return CSteamID.Of((uint)Animator.StringToHash(Social.localUser.id)); }
    }
}
