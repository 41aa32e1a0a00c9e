/*
 * Decides whether the current Windows user holds a given file-system right on a file or directory.
 * Both HasAccess overloads read the target's explicit and inherited access rules, keyed by
 * security identifier, and pass them to one shared evaluator. Any exception while reading those
 * rules yields false. The evaluator counts only rules for the user's own SID or a group the user
 * belongs to, and a rule counts only if it grants every bit of the requested right by itself.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace GenerativeDesign.Dynamo.PackAndGo.Models
{
    /// <summary>
    /// <code>
    /// // Check if a folder has read access.
    /// bool hasReadAccess = new FileSystemCurrentUserSecurity().HasAccess(new DirectoryInfo(@"c:\temp\"), FileSystemRights.Read);
    /// </code>
    /// </summary>
    public class FileSystemCurrentUserSecurity
    {
        /// <summary>
        /// The identity and principal are taken once in the constructor and reused by every check.
        /// </summary>
        private readonly WindowsIdentity _currentUser;
        private readonly WindowsPrincipal _currentPrincipal;

        public FileSystemCurrentUserSecurity()
        {
            _currentUser = WindowsIdentity.GetCurrent();
            _currentPrincipal = new WindowsPrincipal(_currentUser);
        }

        public bool HasAccess(DirectoryInfo directory, FileSystemRights right)
        {
            try
            {
                // Get the collection of authorization rules that apply to the directory.
                var acl = directory.GetAccessControl();
                // The two true arguments include both explicit and inherited rules. Asking for
                // SecurityIdentifier makes each IdentityReference a SID, which is what allows the
                // cast passed to IsInRole.
                var rules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));
                if (rules != null)
                    return HasFileOrDirectoryAccess(right, rules);
            }
            catch (Exception)
            {
                // Ignored.
            }
            // The result is false if there are no rules or if reading the ACL failed, for example
            // because the path is missing or its ACL cannot be read.
            return false;
        }

        public bool HasAccess(FileInfo file, FileSystemRights right)
        {
            try
            {
                // Get the collection of authorization rules that apply to the file.
                var acl = file.GetAccessControl();
                var rules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));
                if (rules != null)
                    return HasFileOrDirectoryAccess(right, rules);
            }
            catch (Exception)
            {
                // Ignored.
            }
            return false;
        }

        private bool HasFileOrDirectoryAccess(FileSystemRights right, AuthorizationRuleCollection acl)
        {
            // The order of precedence is: an explicit deny returns false at once, wherever it sits
            // in the list; an explicit allow returns true; otherwise access needs an inherited
            // allow and no inherited deny.
            bool allow = false;
            bool inheritedAllow = false;
            bool inheritedDeny = false;

            for (int i = 0; i < acl.Count; i++)
            {
                var currentRule = (FileSystemAccessRule)acl[i];
                // If the current rule applies to the current user.
                if (_currentUser.User.Equals(currentRule.IdentityReference) || _currentPrincipal.IsInRole((SecurityIdentifier)currentRule.IdentityReference))
                {
                    if (currentRule.AccessControlType.Equals(AccessControlType.Deny))
                    {
                        // For right = Read|Write, a rule granting only Read gives Read &
                        // (Read|Write) = Read, which is not Read|Write. So that rule is ignored,
                        // and rights split across several rules never add up.
                        if ((currentRule.FileSystemRights & right) == right)
                        {
                            if (currentRule.IsInherited)
                            {
                                inheritedDeny = true;
                            }
                            else
                            { // Non inherited "deny" takes overall precedence.
                                return false;
                            }
                        }
                    }
                    else if (currentRule.AccessControlType.Equals(AccessControlType.Allow))
                    {
                        if ((currentRule.FileSystemRights & right) == right)
                        {
                            if (currentRule.IsInherited)
                            {
                                inheritedAllow = true;
                            }
                            else
                            {
                                allow = true;
                            }
                        }
                    }
                }
            }

            if (allow)
            { // Non inherited "allow" takes precedence over inherited rules.
                return true;
            }
            // With no explicit allow, having both an inherited allow and an inherited deny gives
            // false.
            return inheritedAllow && !inheritedDeny;
        }
    }
}
