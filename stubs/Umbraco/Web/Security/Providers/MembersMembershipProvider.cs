// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the MembershipProvider over the stand-in's members, which
// site/Web.config names as the default provider for System.Web.Security.Membership. Passwords are kept
// as SHA-256 hashes; there is no password question, retrieval or lock-out.
using System;
using System.Linq;
using System.Web.Security;
using Umbraco.Core;

namespace Umbraco.Web.Security.Providers
{
    /// <summary>
    /// Keeps members in ContentStore.Current.Members and checks passwords by comparing SHA-256
    /// hashes, with every read and write made under the store's Sync lock; unlike Umbraco's
    /// provider, which works through the member service and reads its settings from its Web.config
    /// entry, the settings below are fixed values.
    /// </summary>
    public class MembersMembershipProvider : MembershipProvider
    {
        public override string ApplicationName { get; set; } = "/";
        public override bool EnablePasswordReset { get { return true; } }
        public override bool EnablePasswordRetrieval { get { return false; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override bool RequiresUniqueEmail { get { return true; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Hashed; } }
        /// <summary>
        /// Fixed here, unlike Umbraco's provider, where the Web.config entry sets these; with
        /// int.MaxValue failed logins never lock a member out, so no lock-out is ever reached.
        /// </summary>
        public override int MaxInvalidPasswordAttempts { get { return int.MaxValue; } }
        public override int PasswordAttemptWindow { get { return 0; } }
        public override int MinRequiredPasswordLength { get { return 1; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        public override string PasswordStrengthRegularExpression { get { return ""; } }

        private static MemberData Find(ContentStore store, string username)
        {
            return store.Members.FirstOrDefault(m => string.Equals(m.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        private MembershipUser ToUser(MemberData m)
        {
            return new MembershipUser(Name, m.Username, m.Id, m.Email, null, null, true, false,
                m.CreateDate, m.CreateDate, m.CreateDate, m.CreateDate, DateTime.MinValue);
        }

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion,
            string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                if (string.IsNullOrWhiteSpace(username))
                    status = MembershipCreateStatus.InvalidUserName;
                else if (string.IsNullOrEmpty(password))
                    status = MembershipCreateStatus.InvalidPassword;
                else if (string.IsNullOrWhiteSpace(email))
                    status = MembershipCreateStatus.InvalidEmail;
                else if (Find(store, username) != null)
                    status = MembershipCreateStatus.DuplicateUserName;
                else if (store.Members.Any(m => string.Equals(m.Email, email, StringComparison.OrdinalIgnoreCase)))
                    status = MembershipCreateStatus.DuplicateEmail;
                else
                    status = MembershipCreateStatus.Success;
                if (status != MembershipCreateStatus.Success)
                    return null;

                var member = new MemberData
                {
                    Id = store.NextNodeId(),
                    Key = Guid.NewGuid(),
                    Username = username,
                    Email = email,
                    Name = username,
                    PasswordHash = ContentStore.HashPassword(password),
                    CreateDate = DateTime.Now,
                    Roles = new System.Collections.Generic.List<string>(),
                    Properties = ContentStore.PlainValues(null)
                };
                store.Members.Add(member);
                return ToUser(member);
            }
        }

        public override bool ValidateUser(string username, string password)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var member = Find(store, username);
                return member != null && password != null && member.PasswordHash == ContentStore.HashPassword(password);
            }
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            if (string.IsNullOrEmpty(newPassword) || !ValidateUser(username, oldPassword))
                return false;
            var store = ContentStore.Current;
            lock (store.Sync)
                Find(store, username).PasswordHash = ContentStore.HashPassword(newPassword);
            return true;
        }

        /// <summary>Gives the member a new random password and returns it.</summary>
        public override string ResetPassword(string username, string answer)
        {
            var password = Membership.GeneratePassword(12, 2);
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var member = Find(store, username);
                if (member == null)
                    throw new MembershipPasswordException("No member " + username);
                member.PasswordHash = ContentStore.HashPassword(password);
            }
            return password;
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var member = Find(store, username);
                return member == null ? null : ToUser(member);
            }
        }

        /// <summary>providerUserKey is the member's id or, as Umbraco's provider takes it, its key (a GUID).</summary>
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var member = store.Members.FirstOrDefault(m => Equals(m.Id, providerUserKey) || Equals(m.Key, providerUserKey));
                return member == null ? null : ToUser(member);
            }
        }

        public override string GetUserNameByEmail(string email)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var member = store.Members.FirstOrDefault(m => string.Equals(m.Email, email, StringComparison.OrdinalIgnoreCase));
                return member == null ? null : member.Username;
            }
        }

        /// <summary>Stores the user's e-mail address.</summary>
        public override void UpdateUser(MembershipUser user)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var member = Find(store, user.UserName);
                if (member == null)
                    throw new System.Configuration.Provider.ProviderException("No member " + user.UserName);
                member.Email = user.Email;
            }
        }

        // Not used by the plug-in or the shop.
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw new NotSupportedException(); }
        /// <summary>
        /// Listing, searching and counting members throw NotSupportedException in this stub, unlike
        /// Umbraco's provider, which answers them from its members.
        /// </summary>
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { throw new NotSupportedException(); }
        public override string GetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw new NotSupportedException(); }
        public override bool UnlockUser(string userName) { throw new NotSupportedException(); }
    }
}
