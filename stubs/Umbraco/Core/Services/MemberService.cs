// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: site members' roles and properties (their passwords are
// the MembershipProvider's, Umbraco.Web.Security.Providers.MembersMembershipProvider).
using System;
using System.Linq;
using Umbraco.Core.Models;

namespace Umbraco.Core.Services
{
    public interface IMemberService
    {
        /// <summary>A copy of the member with this user name (case ignored), or null.</summary>
        IMember GetByUsername(string username);
        void AssignRole(int memberId, string roleName);
        void Save(IMember member);
    }

    public class MemberService : IMemberService
    {
        public IMember GetByUsername(string username)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var data = store.Members.FirstOrDefault(m => string.Equals(m.Username, username, StringComparison.OrdinalIgnoreCase));
                return data == null ? null : new Member(data);
            }
        }

        public void AssignRole(int memberId, string roleName)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var data = store.Members.FirstOrDefault(m => m.Id == memberId);
                if (data == null)
                    throw new ArgumentException("No member with id " + memberId, "memberId");
                if (!data.Roles.Contains(roleName))
                    data.Roles.Add(roleName);
            }
        }

        /// <summary>Stores the member's e-mail, name and properties.</summary>
        public void Save(IMember member)
        {
            var entity = (Member)member;
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var data = store.Members.FirstOrDefault(m => m.Id == entity.Id);
                if (data == null)
                    throw new ArgumentException("No member with id " + entity.Id, "member");
                data.Email = entity.Email;
                data.Name = entity.Name;
                data.Properties = ContentStore.PlainValues(entity.Properties);
            }
        }
    }
}
