/*
 * Keeps a registry of service registrations keyed by the full name of the service type, each
 * holding a list of recipes for producing an instance. The `Add` overloads accept a type to build
 * by reflection, an implementation type, a factory delegate or a ready instance, and all of them
 * go through `AddInternal`. `BuildServiceProvider` passes this collection to `Services`, and
 * `GetServiceTypes` looks registrations up by type.
 */
using System;
using System.Collections.Generic;

namespace LabelCreator.LabelCreatorServices
{
    public class LabelCreatorServiceCollection
    {
        public LabelCreatorServiceCollection Add<T>(Func<IServiceProvider, T> implementationFactory) where T : class
        {
            this.AddInternal<T>(new LabelCreatorServiceTypeImplementationFactory<T>(implementationFactory));
            return this;
        }

        public LabelCreatorServiceCollection Add<T>(T implementationInstance) where T : class
        {
            this.AddInternal<T>(new LabelCreatorServiceTypeInstance<T>(implementationInstance));

            return this;
        }

        public IServiceProvider BuildServiceProvider()
        {
            return new Services(this);
        }

        /// <summary>
        /// Repeated registrations for one service type are appended in order, so `Add&lt;IFoo,
        /// Foo&gt;()` followed by `Add&lt;IFoo&gt;(foo)` leaves two entries under `IFoo`'s full
        /// name.
        /// </summary>
        public IDictionary<string, IList<LabelCreatorServiceType>> ServiceTypes { get; } = new Dictionary<string, IList<LabelCreatorServiceType>>();
        /// <summary>
        /// Registered under `TService`, but the instance is built from `TImplementation`.
        /// </summary>
        public LabelCreatorServiceCollection Add<TService, TImplementation>() where TService : class where TImplementation : class, TService
        {
            this.AddInternal<TService>(new LabelCreatorServiceTypeImplementation<TService>(typeof(TImplementation)));

            return this;
        }

        public IList<LabelCreatorServiceType> GetServiceTypes(Type type)
        {
            IList<LabelCreatorServiceType> serviceTypes;
            // Returns null rather than an empty list when the type was never registered.
            if (!ServiceTypes.TryGetValue(type.FullName, out serviceTypes))
                return null;

            return serviceTypes;
        }

        private void AddInternal<T>(LabelCreatorServiceType labelCreatorServiceType) where T : class
        {
            string key = typeof(T).FullName;

            IList<LabelCreatorServiceType> serviceTypes;
            if (!ServiceTypes.TryGetValue(key, out serviceTypes))
            {
                serviceTypes = new List<LabelCreatorServiceType>();
                ServiceTypes.Add(key, serviceTypes);
            }

            serviceTypes.Add(labelCreatorServiceType);
        }

        public LabelCreatorServiceCollection Add<T>() where T : class
        {
            this.AddInternal<T>(new LabelCreatorServiceType<T>());

            return this;
        }
    }
}
