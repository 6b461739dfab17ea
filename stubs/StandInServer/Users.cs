// Stand-in for the repository server's users and groups: the part of the store (see
// StandInStore.cs for the layout) in users.txt (name, id) and groups.txt (name, id, members).
// Names are matched ignoring case.
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace StandInServer
{
    public static class StandInUsers
    {
        public class Member
        {
            public string Name;
            public string Id;
            public bool IsGroup;
        }

        public static List<Member> GetUsers()
        {
            return Read("users.txt", false);
        }

        public static List<Member> GetGroups()
        {
            return Read("groups.txt", true);
        }

        /// <summary>
        /// The user or group with this name (users first), or null when the server has none.
        /// </summary>
        public static Member FindByName(string name)
        {
            return GetUsers().Find(m => IsName(m, name)) ?? GetGroups().Find(m => IsName(m, name));
        }

        /// <summary>
        /// The name of the user or group with this id, or null when the server has none.
        /// </summary>
        public static string GetNameById(string id, bool isGroup)
        {
            List<Member> members = isGroup ? GetGroups() : GetUsers();
            return members.Find(m => m.Id == id)?.Name;
        }

        /// <summary>
        /// The SEID of a record's owner, written by name; an owner the server doesn't know keeps
        /// its name as its id.
        /// </summary>
        public static SEID GetOwner(string name)
        {
            Member user = GetUsers().Find(m => IsName(m, name));
            return new SEID(user != null ? user.Id : name, false);
        }

        static bool IsName(Member member, string name)
        {
            return string.Equals(member.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static List<Member> Read(string file, bool isGroup)
        {
            List<Member> result = new List<Member>();

            foreach (string[] record in StandInStore.ReadRecords(file))
            {
                if (record.Length < 2)
                    continue;

                result.Add(new Member { Name = record[0], Id = record[1], IsGroup = isGroup });
            }

            return result;
        }
    }
}
