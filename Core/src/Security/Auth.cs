/*
 * Authentication and account management over the users, API keys and temporary keys kept in
 * Globals.McssSettings. A user name is matched ignoring case, and its password is checked against
 * a stored BCrypt hash. An API key with the MCSS_AUTH_KEY_ prefix, the form AddTempApiKey returns,
 * is compared by exact equality; any other key is verified as BCrypt against each stored key.
 * Temporary keys are dropped when a user's password changes, the user is disabled or deleted, or
 * sessions are wiped. Random keys and secrets draw each character separately from the
 * cryptographic generator, using rejection sampling so every character is equally likely.
 */
using BCrypt.Net;
using Core.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Core.Security
{
    public static class Auth
    {
        /// <summary>
        /// Authenticates a user given a username and plain-text password.
        /// </summary>
        /// <param name="username">The username of the user, case-insensitive</param>
        /// <param name="password">The plain-text password</param>
        /// <returns>True if the authentication succeeds, fale otherwise.</returns>
        public static bool Authenticate(string username, string password)
        {
            try
            {
                // First throws when no enabled user matches, and ToLower throws on a null name;
                // the catch turns both into false. If several enabled users share a name ignoring
                // case, only the first one is checked.
                var userFromUsername = Globals.McssSettings.WebApiUsers
                    .Where(x => x.Username.ToLower() == username.ToLower() && x.IsEnabled)
                    .First();

                // The flags match CreateBCryptHash, which hashes with enhanced entropy off.
                return BCrypt.Net.BCrypt.Verify(password, userFromUsername.Password ?? "", false, HashType.SHA384);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Authenticates an Api key.
        /// </summary>
        /// <param name="apiKey">The api key</param>
        /// <returns>True if the authentication succeeds, fale otherwise.</returns>
        public static bool Authenticate(
            string apiKey,
            out bool isAdmin,
            out bool allServersAreAuthorized,
            out IDictionary<Guid, ServerPermissions> authorizedServers)
        {
            // The out values are set first, so every failure path, including a thrown exception,
            // reports no admin rights, no blanket access and an empty catalog.
            isAdmin = false;
            allServersAreAuthorized = false;
            authorizedServers = new Dictionary<Guid, ServerPermissions>();

            try
            {
                // Permanent keys come before temporary ones, and the first key that matches
                // decides the permissions.
                foreach (var currentKey in Globals.McssSettings.ApiKeys.Union(Globals.McssSettings.TempApiKeys))
                {
                    // This depends only on apiKey, and a null apiKey counts as not prefixed. A
                    // non-prefixed key costs one BCrypt verification for each stored key until one
                    // matches.
                    bool isDirectKeyComparison = apiKey?.StartsWith("MCSS_AUTH_KEY_") ?? false;
                    bool authenticationSuccess = false;

                    if (isDirectKeyComparison)
                    {
                        authenticationSuccess = currentKey.Key == apiKey;
                    }
                    else
                    {
                        authenticationSuccess = BCrypt.Net.BCrypt.Verify(apiKey, currentKey.Key ?? "", false, HashType.SHA384);
                    }

                    if (authenticationSuccess)
                    {
                        isAdmin = currentKey.IsAdmin;
                        allServersAreAuthorized = currentKey.HasAccessToAllServers;
                        // A missing catalog becomes an empty dictionary, so a successful result
                        // never returns null.
                        authorizedServers = currentKey.CustomServerAuthorizationCatalog ?? new Dictionary<Guid, ServerPermissions>();
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DoesUserExist(Guid userId)
        {
            return Globals.McssSettings.WebApiUsers
                .Where(u => u.Identifier == userId)
                .Any();
        }

        public static bool DoesUsernameExist(string username)
        {
            // The name is matched ignoring case, as in Authenticate, so AddUser refuses names that
            // differ only in letter case.
            return Globals.McssSettings.WebApiUsers
                .Where(u => u.Username.ToLower() == username.ToLower())
                .Any();
        }

        public static bool DoesApiKeyNameExist(string name)
        {
            // Only permanent keys are searched; the names of temporary keys are not checked.
            return Globals.McssSettings.ApiKeys
                .Where(k => k.Name.ToLower() == name.ToLower())
                .Any();
        }

        public static IEnumerable<UserDetails> GetUsers()
        {
            // The query is lazy, so it reads the settings when it is enumerated. Each UserDetails
            // gets its own copy of the permission catalog, and the password is left out. A null
            // catalog makes the Dictionary constructor throw.
            return Globals.McssSettings.WebApiUsers
                .Select(u => new UserDetails(u.Identifier, u.AvatarIdentifier, u.Username, u.IsEnabled, u.IsAdmin, u.HasAccessToAllServers, u.PanelSettings, new Dictionary<Guid, ServerPermissions>(u.CustomServerAuthorizationCatalog), u.CreatedAt, u.LastModifiedAt));
        }

        public static UserDetails? GetUser(Guid userId)
        {
            return Globals.McssSettings.WebApiUsers
                .Where(u => u.Identifier == userId)
                .Select(u => new UserDetails(u.Identifier, u.AvatarIdentifier, u.Username, u.IsEnabled, u.IsAdmin, u.HasAccessToAllServers, u.PanelSettings, new Dictionary<Guid, ServerPermissions>(u.CustomServerAuthorizationCatalog), u.CreatedAt, u.LastModifiedAt))
                .FirstOrDefault();
        }

        public static UserDetails? GetUserFromUsername(string username)
        {
            // The name is matched ignoring case, and the first match wins.
            return Globals.McssSettings.WebApiUsers
                .Where(u => u.Username.ToLower() == username.ToLower())
                .Select(u => new UserDetails(u.Identifier, u.AvatarIdentifier, u.Username, u.IsEnabled, u.IsAdmin, u.HasAccessToAllServers, u.PanelSettings, new Dictionary<Guid, ServerPermissions>(u.CustomServerAuthorizationCatalog), u.CreatedAt, u.LastModifiedAt))
                .FirstOrDefault();
        }

        public static bool AddUser(string username, string plainPassword, bool enabled, bool isAdmin, bool hasAccessToAllServers, IDictionary<Guid, ServerPermissions> customServerAccessList)
        {
            // A name already taken, ignoring case, gives false and adds nothing. The password is
            // BCrypt-hashed before it is stored.
            if (DoesUsernameExist(username))
            {
                return false;
            }

            UserCredential userCredential = new UserCredential()
            {
                Username = username,
                Password = Hashing.CreateBCryptHash(plainPassword),
                IsEnabled = enabled,
                IsAdmin = isAdmin,
                HasAccessToAllServers = hasAccessToAllServers,
                CustomServerAuthorizationCatalog = customServerAccessList,
            };
            Globals.McssSettings.WebApiUsers.Add(userCredential);

            return true;
        }

        public static bool AddApiKey(string name, string plainApiKey, bool isAdmin, bool hasAccessToAllServers, IDictionary<Guid, ServerPermissions> customServerAccessList)
        {
            try
            {
                // ApiKey receives the BCrypt hash, not the plain key, which matches the hash check
                // Authenticate uses for non-prefixed keys. Name uniqueness isn't checked here;
                // DoesApiKeyNameExist is a separate call. Any exception gives false.
                var apiKey = new ApiKey(Hashing.CreateBCryptHash(plainApiKey))
                {
                    Name = name,
                    IsAdmin = isAdmin,
                    HasAccessToAllServers = hasAccessToAllServers,
                    CustomServerAuthorizationCatalog = customServerAccessList,
                };
                Globals.McssSettings.ApiKeys.Add(apiKey);

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static string? AddTempApiKey(Guid userId, bool isAdmin, bool hasAccessToAllServers, Dictionary<Guid, ServerPermissions> customServerAccessList)
        {
            try
            {
                // The returned key is the prefix plus 120 random letters and digits. The prefix is
                // what routes the key to exact comparison in Authenticate.
                string tempApiKey = "MCSS_AUTH_KEY_" + GenerateApiKey();
                var apiKey = new TempApiKey(tempApiKey)
                {
                    Name = "MCSS_AUTH_KEY_" + userId.ToString(),
                    IsAdmin = isAdmin,
                    HasAccessToAllServers = hasAccessToAllServers,
                    CustomServerAuthorizationCatalog = customServerAccessList,
                    BelongsToUserId = userId,
                };
                Globals.McssSettings.TempApiKeys.Add(apiKey);

                return tempApiKey;
            }
            catch (System.Exception)
            {
                // Null is returned on failure, so callers must check for it.
                return default;
            }
        }

        public static void UpdateUserIfNeeded(Guid userId, string? plainTextPassword, bool? userEnabled, bool? isAdmin, bool? hasAccessToAllServers, IDictionary<Guid, ServerPermissions> customServerPermissionCatalog, out bool serverAccessHasChanged)
        {
            serverAccessHasChanged = false;

            var user = Globals.McssSettings.WebApiUsers
                .Where(u => u.Identifier == userId)
                .FirstOrDefault();
            if (user == null)
            {
                return;
            }

            // && binds tighter than ||, so access counts as changed when a supplied all-servers
            // flag differs, or when the catalog is a different object. Because the catalog is
            // compared by reference, a new dictionary with equal contents still counts as a
            // change.
            if (hasAccessToAllServers.HasValue && user.HasAccessToAllServers != hasAccessToAllServers.Value ||
                user.CustomServerAuthorizationCatalog != customServerPermissionCatalog)
            {
                serverAccessHasChanged = true;
            }

            // A null or empty password keeps the existing hash.
            if (!string.IsNullOrEmpty(plainTextPassword))
            {
                user.Password = Hashing.CreateBCryptHash(plainTextPassword);
            }
            // Null flags keep their current values, but the catalog below is always replaced.
            user.IsEnabled = userEnabled.HasValue ? userEnabled.Value : user.IsEnabled;
            user.IsAdmin = isAdmin.HasValue ? isAdmin.Value : user.IsAdmin;
            user.HasAccessToAllServers = hasAccessToAllServers.HasValue ? hasAccessToAllServers.Value : user.HasAccessToAllServers;
            user.CustomServerAuthorizationCatalog = customServerPermissionCatalog;
            user.LastModifiedAt = DateTime.UtcNow;

            // If password has changed, remove the user session so they have to login with the new password
            if (!string.IsNullOrEmpty(plainTextPassword) || !user.IsEnabled)
            {
                // Disabling a user also removes their temporary keys, so keys already issued stop
                // authenticating.
                RemoveUserSession(userId);
            }
        }

        public static bool WipeTempSesions()
        {
            // Removes every user's temporary keys, and the result is always true.
            Globals.McssSettings.TempApiKeys.Clear();
            return true;
        }

        public static bool WipeTempSesion(Guid userId)
        {
            // Does the same as RemoveUserSession but returns true.
            Globals.McssSettings.TempApiKeys.RemoveAll(t => t.BelongsToUserId == userId);
            return true;
        }

        public static void RemoveUserSession(Guid userId)
        {
            Globals.McssSettings.TempApiKeys.RemoveAll(u => u.BelongsToUserId == userId);
        }

        public static void DeleteUser(Guid userId)
        {
            Globals.McssSettings.WebApiUsers.RemoveAll(u => u.Identifier == userId);
            RemoveUserSession(userId);
        }

        public static void RemoveApiKey(string apiKey)
        {
            // Removes every permanent key whose stored Key equals the argument, ignoring case;
            // temporary keys are not touched.
            Globals.McssSettings.ApiKeys.RemoveAll(u => u.Key.ToLower() == apiKey.ToLower());
        }

        /// <summary>
        /// Returns 60 characters, each chosen independently by the cryptographic RNG. Only ASCII
        /// characters are used, as Mono can't read a certificate file whose password has others.
        /// </summary>
        public static string GenerateCertificateSecret()
        {
            const string allowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789&'(!)-/*-+^$=:;,?./+%*_";
            return new string(Enumerable.Repeat(allowedChars, 60)
              .Select(s => s[GetInt32(s.Length)]).ToArray());
        }

        public static string GenerateApiKey()
        {
            const string allowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            // 120 characters from 62 symbols give about 120 × 5.95 ≈ 714 bits of randomness.
            return new string(Enumerable.Repeat(allowedChars, 120)
              .Select(s => s[GetInt32(s.Length)]).ToArray());
        }

        /// <summary>
        /// A uniform random number from 0 up to toExclusive, drawn from the cryptographic RNG.
        /// </summary>
        private static int GetInt32(int toExclusive)
        {
            // A new generator is created and disposed for each character drawn.
            using var rng = RandomNumberGenerator.Create();
            var bytes = new byte[4];
            // limit is the largest multiple of toExclusive that fits in uint, and draws at or
            // above it are repeated. For 62, 4294967295 % 62 = 3, so limit = 4294967292 and only
            // the four top values are redrawn. toExclusive must be positive, since zero throws
            // DivideByZeroException.
            uint limit = uint.MaxValue - uint.MaxValue % (uint)toExclusive;
            uint value;
            do
            {
                rng.GetBytes(bytes);
                // The four bytes are read as one unsigned 32-bit value in the machine's byte
                // order.
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);

            return (int)(value % (uint)toExclusive);
        }
    }
}
