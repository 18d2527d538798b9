using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace VelreLia.Shared.Core
{
    /// <summary>
    /// Answers what the current user may do with a folder, and picks the cache folder from that.
    /// </summary>
    public sealed class CurrentUserSecurity
    {
        private static volatile CurrentUserSecurity instance;
        private static object syncRoot = new Object();

        private CurrentUserSecurity() { }

        public static CurrentUserSecurity Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new CurrentUserSecurity();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// True when an allow rule of the current user or one of its groups grants all of rights on the
        /// folder and no deny rule takes any of them away. Where the ACL can't be read (Mono), the folder
        /// is asked directly: it must exist and, for write rights, take a file.
        /// </summary>
        public bool HasAccess(DirectoryInfo directory, FileSystemRights rights)
        {
            try
            {
                bool allowed = false, denied = false;
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                var rules = directory.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (FileSystemAccessRule rule in rules)
                {
                    if (!identity.User.Equals(rule.IdentityReference) && !identity.Groups.Contains(rule.IdentityReference))
                        continue;

                    if (rule.AccessControlType == AccessControlType.Deny && (rule.FileSystemRights & rights) != 0)
                        denied = true;
                    else if (rule.AccessControlType == AccessControlType.Allow && (rule.FileSystemRights & rights) == rights)
                        allowed = true;
                }
                return allowed && !denied;
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException || ex is NotImplementedException)
            {
                return CanUse(directory, rights);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The configured folder when one is chosen and the user may write to it (a folder that does not
        /// exist yet is created by the caller), otherwise the default folder.
        /// </summary>
        public string SelectCacheFolder(string configuredFolder, string defaultFolder)
        {
            if (string.IsNullOrWhiteSpace(configuredFolder))
                return defaultFolder;

            var directory = new DirectoryInfo(configuredFolder);
            return !directory.Exists || HasAccess(directory, FileSystemRights.Write) ? configuredFolder : defaultFolder;
        }

        private static bool CanUse(DirectoryInfo directory, FileSystemRights rights)
        {
            if (!directory.Exists)
                return false;

            if ((rights & FileSystemRights.Write) == 0)
                return true;

            try
            {
                string probe = Path.Combine(directory.FullName, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
