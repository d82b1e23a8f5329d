/*
 * Adapts a Castle Windsor container to IServiceProvider-style lookups and starts selected
 * components once registration ends. The constructor hooks two kernel events. Each component model
 * is checked for a supported lifestyle. For each singleton or default-lifestyle component whose
 * implementation implements IStartableComponent, the first service type is recorded.
 * RegistrationComplete later resolves those services and calls Start on them. Components
 * registered before the resolver is constructed go through neither hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Castle.Core;
using Castle.Core.Internal;
using Castle.MicroKernel;
using Castle.MicroKernel.ComponentActivator;
using Castle.MicroKernel.Lifestyle;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

using Ralnovex.Common.Utils.Collections;

namespace Ralnovex.Common.Utils.IoC
{
    public class WindsorDependencyResolver : IWindsorDependencyResolver, IServiceProvider, IDisposable
    {
        private readonly IWindsorContainer container;
        /// <summary>
        /// Null until the first startable component registers. It is read through Startables, which
        /// turns null into an empty sequence.
        /// </summary>
        private Set<Type> startableCandidates;

        public WindsorDependencyResolver(IWindsorContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            container.Kernel.ComponentModelCreated += ValidateComponent;
            container.Kernel.ComponentRegistered += AddStartableComponent;

            this.container = container;
        }

        protected IWindsorContainer Container
        {
            get { return container; }
        }

        protected IEnumerable<Type> Startables
        {
            get { return startableCandidates ?? Enumerable.Empty<Type>(); }
        }

        public void RegistrationComplete()
        {
            // Call this after all registrations are done; resolving here creates the instances. A
            // result that is not IStartableComponent is skipped. Nothing records that Start ran,
            // so a second call starts them again.
            foreach (var type in Startables)
            {
                var startable = Container.Resolve(type) as IStartableComponent;

                if (startable != null)
                {
                    startable.Start();
                }
            }
        }

        public virtual void Register<TService>(ComponentRegistration<TService> registration) where TService : class
        {
            if (registration == null)
            {
                throw new ArgumentNullException("registration");
            }

            container.Register(registration);
        }

        public virtual object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            // Returns null for an unregistered service instead of letting Resolve throw.
            if (!container.Kernel.HasComponent(serviceType))
            {
                return null;
            }

            return container.Resolve(serviceType);
        }

        public virtual object GetService(string name, Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            // Only the name is checked; serviceType is simply passed on to Resolve.
            if (!container.Kernel.HasComponent(name))
            {
                return null;
            }

            return container.Resolve(name, serviceType);
        }

        public virtual IEnumerable<object> GetServices(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            return container.ResolveAll(serviceType).Cast<object>();
        }

        private void AddStartableComponent(string key, IHandler handler)
        {
            var lifestyle = handler.ComponentModel.LifestyleType;

            // Only the default (Undefined) and Singleton lifestyles are recorded; all others
            // return here.
            if ((lifestyle == LifestyleType.Undefined ||
                lifestyle == LifestyleType.Singleton) == false)
            {
                return;
            }

            var implType = GetImplementationType(handler.ComponentModel);

            if (implType != null &&
                typeof(IStartableComponent).IsAssignableFrom(implType))
            {
                if (startableCandidates == null)
                {
                    startableCandidates = new Set<Type>();
                }

                // This first service type is what RegistrationComplete resolves.
                startableCandidates.Add(handler.ComponentModel.Services.First());
            }
        }

        /// <summary>
        /// Finds the concrete type behind a registration. Factory-method registrations report
        /// LateBoundComponent as their implementation, so the type is taken from the generic
        /// argument of FactoryMethodActivator&lt;T&gt;. Any other late-bound form gives null, and
        /// such a component is never recorded as startable.
        /// </summary>
        private static Type GetImplementationType(ComponentModel componentModel)
        {
            if (componentModel.Implementation != typeof(LateBoundComponent))
            {
                return componentModel.Implementation;
            }

            if (componentModel.CustomComponentActivator == null ||
                componentModel.CustomComponentActivator.IsGenericType == false ||
                componentModel.CustomComponentActivator.GetGenericTypeDefinition() != typeof(FactoryMethodActivator<>))
            {
                return null;
            }

            return componentModel.CustomComponentActivator.GetGenericArguments()[0];
        }
        
        /// <summary>
        /// Accepts Singleton, Transient and Bound. The default lifestyle is accepted only with a
        /// known implementation. Scoped is accepted only with no scope accessor or with
        /// LifetimeScopeAccessor. Every other lifestyle throws ArgumentException when the model is
        /// created. The method is virtual, so subclasses can change the set.
        /// </summary>
        protected virtual void ValidateComponent(ComponentModel model)
        {
            switch (model.LifestyleType)
            {
                case LifestyleType.Undefined:
                    if (model.Implementation == null)
                    {
                        throw new ArgumentException("Lifestyle type not supported: " + model);
                    }
                    break;

                case LifestyleType.Scoped:
                    var scopeAccessorType = model.GetScopeAccessorType();
                    if (scopeAccessorType != null && scopeAccessorType != typeof(LifetimeScopeAccessor))
                    {
                        throw new ArgumentException("Lifestyle type not supported: " + model);
                    }
                    break;

                case LifestyleType.Singleton:
                case LifestyleType.Transient:
                case LifestyleType.Bound:
                    break;

                default:
                    throw new ArgumentException("Lifestyle type not supported: " + model);
            }
        }

        public void Dispose()
        {
        }
    }
}
