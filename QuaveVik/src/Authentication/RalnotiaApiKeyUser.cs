/*
 * Holds a user authenticated by an API key: the key doubles as the display name, plus an admin
 * flag and a map from server ids to permissions.
 */
using Core.WebApi;
using GenHTTP.Api.Content.Authentication;
using QuaveVik.Params;
using System;
using System.Collections.Generic;

namespace QuaveVik.Authentication
{
    public class RalnotiaApiKeyUser : IUser
    {
        public string DisplayName => Key;

        public string Key { get; }

        public bool IsAdmin { get; }

        public IDictionary<Guid, ServerPermissions> AuthorizedServers { get; } = new Dictionary<Guid, ServerPermissions>();

        public RalnotiaApiKeyUser(string key)
        {
            Key = key;
        }

        public RalnotiaApiKeyUser(string key, bool isAdmin, IDictionary<Guid, ServerPermissions>? authorizedServers)
            :this(key)
        {
            IsAdmin = isAdmin;

            // A null map keeps the empty dictionary from the initializer, so AuthorizedServers is
            // never null; a non-null map is stored by reference as given.
            if (authorizedServers != null)
                AuthorizedServers = authorizedServers;
          
        }
    }
}
