/*
 * Lists the JSON names that a type's members serialize under, using a fresh default contract
 * resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralnovex.Driver.Fortinet.Api.Dto {
    static class JsonExtensions
    {
        public static IReadOnlyList<string> GetJsonPropertyNames(this Type type) {
            // Arrays, dictionaries and primitives do not resolve to object contracts, so they give
            // an empty list; ignored members are skipped, so DeviceData yields "conn_status" but
            // not ConnectionStatus.
            if (!(new DefaultContractResolver().ResolveContract(type) is JsonObjectContract contract))
                return new List<string>();

            return contract.Properties
                .Where(property => !property.Ignored)
                .Select(property => property.PropertyName)
                .ToList();
        }
    }
}
