/*
 * Pairs each AuthorizationType value with a display name. The names appear once in a fixed list of
 * pairs and again in a parallel list of names in the same order, so an index into one matches the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace es.talsaro.utils.dataaccess.http
{
    public class DTOAuthorizationType
    {
        public AuthorizationType Type { get; set; }
        public string Name { get; set; }
    }

    public static class AuthorizationTypes
    {

        public static readonly DTOAuthorizationType[] List = new[] {
            new DTOAuthorizationType { Type=AuthorizationType.None, Name="None" },
            new DTOAuthorizationType { Type=AuthorizationType.Basic, Name="Basic" },
            new DTOAuthorizationType { Type=AuthorizationType.Bearer, Name="Bearer" },
            new DTOAuthorizationType { Type=AuthorizationType.Key, Name="Key" }
        };
        

        /// <summary>
        /// Must stay aligned with List, entry by entry.
        /// </summary>
        public static readonly string[] ListNames = new string[] {
            "None",
            "Basic",
            "Bearer",
            "Key"
        };
    }

}
