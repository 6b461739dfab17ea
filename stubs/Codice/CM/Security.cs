// Stand-in for the maker's Codice.CM.Common security types: a user's or group's server id (SEID)
// and the users and groups the server lists. Only the members the project calls.
using System;
using System.Text.Json.Serialization;

namespace Codice.CM.Common
{
    /// <summary>
    /// A user or group as the server knows it: its id, and whether it is a group. Two SEIDs are
    /// equal when both are.
    /// </summary>
    public class SEID
    {
        public readonly string Data;
        public readonly bool IsGroup;

        /// <summary>
        /// The password (or token) that goes with the user when it signs in; not part of equality.
        /// </summary>
        public readonly string Password;

        [JsonConstructor]
        public SEID(string data, bool isGroup)
        {
            Data = data;
            IsGroup = isGroup;
        }

        public SEID(string data, bool isGroup, string password) : this(data, isGroup)
        {
            Password = password;
        }

        public override bool Equals(object obj)
        {
            return obj is SEID other && other.Data == Data && other.IsGroup == IsGroup;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Data, IsGroup);
        }
    }

    public static class SEIDConsts
    {
        /// <summary>
        /// The entry that stands for the owner of the object whose permissions are set.
        /// </summary>
        public const string OWNER_SEID_NAME = "Owner";
    }

    /// <summary>
    /// A user or group listed by the server; equal by name and kind.
    /// </summary>
    public class SecurityMember
    {
        public readonly string Name;
        public readonly bool IsGroup;

        public SecurityMember(string name, bool isGroup)
        {
            Name = name;
            IsGroup = isGroup;
        }

        public override bool Equals(object obj)
        {
            return obj is SecurityMember other && other.Name == Name && other.IsGroup == IsGroup;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Name, IsGroup);
        }
    }
}
