/*
 * Reads the non-public Services property of a Castle Windsor ComponentRegistration by reflection
 * and returns the service types it holds. If that property is not found, GetProperty returns null
 * and the call throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Castle.MicroKernel.Registration;

// ReSharper disable once CheckNamespace
namespace Ralnovex.Common.Utils.IoC
{
    public static class ComponentRegistrationExtensions
    {
        public static IEnumerable<Type> GetServices<TService>(this ComponentRegistration<TService> registration) where TService : class
        {
            return
                (IEnumerable<Type>)registration.GetType()
                    .GetProperty("Services", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetGetMethod(true)
                    .Invoke(registration, null);
        }
    }
}
