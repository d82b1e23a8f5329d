/*
 * Detects through reflection, without a compile-time reference to System.Web, whether the process
 * runs under the ASP.NET host, and if so exposes the current request's Items dictionary. The
 * static constructor runs once: it looks for an already loaded System.Web assembly with the
 * expected public key token, treats a non-null HttpRuntime.AppDomainAppId as hosted, and only then
 * compiles the Items getter. When not hosted, CurrentItems and ApplicationPoolName return null,
 * which CallContextFacade relies on to choose its store. Only assemblies loaded at the time of
 * that first use are considered.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Ralnovex.Common.Utils
{
    public static class ReflectedHttpContext
    {
        /// <summary>
        /// Left null when not hosted; CurrentItems checks IsHosted first, so it is never invoked
        /// then.
        /// </summary>
        static readonly Func<IDictionary> currentHttpContextItemsGetter;

        static readonly bool isHosted;

        static ReflectedHttpContext()
        {
            var systemWeb = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a =>
                    a.GetName().Name == "System.Web" && ConvertToHex(a.GetName().GetPublicKeyToken()) == "b03f5f7f11d50a3a");

            if (systemWeb != null)
            {
                var httpRuntimeType = systemWeb.GetType("System.Web.HttpRuntime");

                // AppDomainAppId is read as a static property; a non-null value is taken to mean
                // hosted.
                isHosted = httpRuntimeType.GetProperty("AppDomainAppId",
                    BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public).GetValue(null) != null;

                if (isHosted)
                {
                    var httpContextType = systemWeb.GetType("System.Web.HttpContext");

                    currentHttpContextItemsGetter = CreateHttpContextCurrentItemsGetter(httpContextType);
                }
            }
        }

        /// <summary>
        /// Converts a byte array into a string that represents a hex string
        /// </summary>
        /// <param name="bytes">bytes to convert</param>
        static string ConvertToHex(byte[] bytes)
        {
            // Writes each byte as two lowercase hex digits, so bytes 0A and FF become "0aff".
            var result = bytes.Aggregate(new StringBuilder(bytes.Length * 2),
                (builder, b) => builder.Append(b.ToString("x2"))).ToString();

            return result;
        }

        /// <summary>
        /// Gets a value indicating whether this host is hosted (running on a web server).
        /// </summary>
        public static bool IsHosted => isHosted;

        /// <summary>
        /// Gets the items for the current HttpContext.
        /// </summary>
        public static IDictionary CurrentItems => IsHosted ? currentHttpContextItemsGetter.Invoke() : null;

        /// <summary>
        /// Read from the process environment; null when not hosted or when the variable is not set.
        /// </summary>
        public static string ApplicationPoolName => IsHosted ? Environment.GetEnvironmentVariable("APP_POOL_ID", EnvironmentVariableTarget.Process) : null;

        /// <summary>
        /// Builds the HttpContext.Current.Items accessor.
        /// </summary>
        /// <param name="httpContextType">The HttpContext type.</param>
        static Func<IDictionary> CreateHttpContextCurrentItemsGetter(Type httpContextType)
        {
            // Equivalent of:
            //
            // static IDictionary Getter()
            // {
            //     HttpContext current = HttpContext.Current;
            //     if (current == null) return null;
            //
            //     return current.Items;
            // }

            var currentGetter = httpContextType.GetProperty("Current",
                BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public).GetGetMethod();
            var itemsGetter = httpContextType.GetProperty("Items", BindingFlags.Instance | BindingFlags.Public)
                .GetGetMethod();
            var contextInstance = Expression.Variable(httpContextType);
            var dictionaryInstance = Expression.Variable(typeof(IDictionary));
            // Declares two locals and assigns Current to the first, then sets the second to null
            // or to that context's Items; a block's last expression is its value, so the
            // dictionary is returned.
            var block = Expression.Block(new[] {dictionaryInstance, contextInstance}, Expression.Assign(contextInstance,
                Expression.Call(null, currentGetter)), Expression.IfThenElse(
                Expression.Equal(contextInstance, Expression.Constant(null, httpContextType)),
                Expression.Assign(dictionaryInstance, Expression.Constant(null, typeof(IDictionary))),
                Expression.Assign(dictionaryInstance, Expression.Call(contextInstance, itemsGetter))), dictionaryInstance);

            // Compiled once in the static constructor, so each later call runs as a plain delegate
            // instead of a reflection invoke.
            return Expression.Lambda<Func<IDictionary>>(block).Compile();
        }
    }
}
