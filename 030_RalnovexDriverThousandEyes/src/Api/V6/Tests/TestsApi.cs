/*
 * Calls the v6 test endpoints: all tests, tests of one type, or the details of one test. Each call
 * can be scoped to an account group through an aid query parameter. Requests and deserialization
 * go through ApiBase.GetAsync with the shared client, policy and serializer. For typed listings,
 * the response JSON is edited before conversion so that each test carries the type its subtype
 * selection needs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using log4net;
using Newtonsoft.Json.Linq;
using Polly;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    internal sealed class TestsApi : ApiBase, ITestsApi
    {
        public TestsApi(HttpClient client, AsyncPolicy<HttpResponseMessage> policy, ILog log, ISerializer serializer) :
            base(client, policy, log, serializer)
        {
        }

        public Task<TestList> GetTestsAsync(int? accountGroupId = null, CancellationToken cancellationToken = default)
        {
            QueryString queryString = ToQueryString(accountGroupId);
            string url = $"tests.json{queryString}";

            return GetAsync<TestList>(url, cancellationToken);
        }

        public Task<TestList> GetTestsAsync(TestType type, int? accountGroupId = null,
            CancellationToken cancellationToken = default)
        {
            // Uses the same wire name as the JSON, such as a member's EnumMember value. An
            // undefined numeric value has no name and throws.
            if (!EnumUtil.TryGetEnumName(type, out string testType))
            {
                throw new InvalidEnumArgumentException(nameof(type), (int) type, typeof(TestType));
            }

            QueryString queryString = ToQueryString(accountGroupId);
            string url = $"tests/{testType}.json{queryString}";

            // The transformer runs on the parsed JObject before it becomes a TestList.
            return GetAsync<TestList>(url, cancellationToken,
                obj => AddTestType(obj, testType));
        }

        public Task<TestList> GetTestDetailsAsync(int testId, int? accountGroupId = null,
            CancellationToken cancellationToken = default)
        {
            // Zero is allowed; only negative ids are rejected.
            if (testId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(testId), "Must be >=0");
            }

            QueryString queryString = ToQueryString(accountGroupId);
            string url = $"tests/{testId}.json{queryString}";

            return GetAsync<TestList>(url, cancellationToken);
        }

        /// <summary>
        ///     The test type is not included in the JSON returned by the API for the resource type, but
        ///     having it present in the record is useful for downstreams code to make decisions. This method
        ///     augments the raw JSON with the type information.
        /// </summary>
        private static void AddTestType(JObject obj, string testType)
        {
            // JObject's indexer is case-sensitive, so this finds only a lowercase test array; any
            // other shape leaves the JSON unchanged.
            JArray tests = obj["test"] as JArray;
            if (tests == null)
            {
                return;
            }

            foreach (JObject test in tests.OfType<JObject>())
            {
                // Overwrites any existing type value with the requested one.
                test["type"] = testType;
            }
        }

        public static QueryString ToQueryString(int? accountGroupId)
        {
            // A null id compares false here and passes; only negative values throw.
            if (accountGroupId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(accountGroupId), accountGroupId, "Must be >=0.");
            }

            QueryString queryString = QueryString.Build
                .WithParameter("aid", accountGroupId);
            return queryString;
        }
    }
}
