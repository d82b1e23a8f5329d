/*
 * Adds Castle Windsor component registration and lookup by name and type to IServiceProvider, and
 * is disposable.
 */
using System;

using Castle.MicroKernel.Registration;

namespace Ralnovex.Common.Utils.IoC
{
    public interface IWindsorDependencyResolver : IServiceProvider, IDisposable
    {
        object GetService(string name, Type serviceType);

        void Register<TService>(ComponentRegistration<TService> registration) where TService : class;
    }
}
