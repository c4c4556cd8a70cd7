/*
 * Holds service instances in lists keyed by full type name and acts as the program's service
 * provider. Instances can be added under one type or, through AddAllTypes, under their class,
 * every interface and every base class. A lookup that finds no list asks the
 * LabelCreatorServiceCollection for the registered types, creates them with this container as
 * their provider and caches them, so later lookups return the same objects. GetService returns the
 * earliest instance of a list and GetServices all of them. Disposing disposes every cached
 * instance that implements IDisposable and discards the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LabelCreator.LabelCreatorServices
{
    public class Services : IServiceProvider
    {
        private readonly LabelCreatorServiceCollection labelCreatorServiceCollection;

        private bool disposed;

        /// <summary>
        /// List order is registration order, which decides what GetService returns.
        /// </summary>
        private IDictionary<string, IList<object>> servicesByType = new Dictionary<string, IList<object>>();

        public Services(LabelCreatorServiceCollection labelCreatorServiceCollection)
        {
            this.labelCreatorServiceCollection = labelCreatorServiceCollection;
        }

        public void AddAllTypes(object service)
        {
            this.AddAllTypesInternal(service.GetType(), service);
        }

        public void Add<T>(T service) where T : class
        {
            this.Add(typeof(T), service);
        }

        /// <summary>
        /// Recurses down the hierarchy, stopping at object or at a null base type (interfaces have
        /// none). Example: for class A : B, IX with B : IY, GetInterfaces on A yields IX and IY,
        /// and B yields IY again, so the instance ends up twice under IY.
        /// </summary>
        private void AddAllTypesInternal(Type type, object service)
        {
            if (type == null || type == typeof(object))
            {
                return;
            }

            this.Add(type, service);
            foreach (var t in type.GetInterfaces())
            {
                this.AddAllTypesInternal(t, service);
            }

            this.AddAllTypesInternal(type.BaseType, service);
        }

        /// <summary>
        /// Creates the list on first use for that type name, then appends.
        /// </summary>
        public void Add(Type type, object service)
        {
            IList<object> list;
            if (!this.servicesByType.TryGetValue(type.FullName, out list))
            {
                list = new List<object>();
                this.servicesByType.Add(type.FullName, list);
            }

            list.Add(service);
        }

        /// <summary>
        /// A first registration stores a materialized copy of the sequence; later ones append each
        /// item to the existing list.
        /// </summary>
        public void Add(Type type, IEnumerable<object> services)
        {
            IList<object> list;
            if (!this.servicesByType.TryGetValue(type.FullName, out list))
            {
                this.servicesByType.Add(type.FullName, services.ToList());
                return;
            }
            
            foreach (var s in services)
            {
                list.Add(s);
            }
        }

        public IEnumerable<T> GetServices<T>() where T : class
        {
            Type serviceType = typeof(T);

            IList<object> servicesList;
            if (this.servicesByType.TryGetValue(serviceType.FullName, out servicesList))
            {
                // Cast wraps the stored list without copying, so instances added later are seen
                // when the result is enumerated.
                return servicesList.Cast<T>();
            }

            // A null from the collection means the type is unknown, giving an empty sequence
            // rather than an error.
            var types = this.labelCreatorServiceCollection.GetServiceTypes(serviceType);
            if (types != null)
            {
                return this.CreateAndAddInstances(serviceType, types).Cast<T>();
            }

            return Enumerable.Empty<T>();
        }

        public object GetService(Type serviceType)
        {
            IList<object> servicesList;
            if (this.servicesByType.TryGetValue(serviceType.FullName, out servicesList))
            {
                return servicesList.First();
            }
            
            var types = this.labelCreatorServiceCollection.GetServiceTypes(serviceType);
            if (types != null)
            {
                return this.CreateAndAddInstances(serviceType, types).First();
            }

            return null;
        }

        /// <summary>
        /// Each instance gets this container, so its constructor can resolve its own dependencies,
        /// as LabelSearchService does, possibly creating further services first.
        /// </summary>
        private IList<object> CreateAndAddInstances(Type serviceType, IList<LabelCreatorServiceType> typeList)
        {
            var services = typeList.Select(n => n.CreateInstance(this)).ToList();
            this.Add(serviceType, services);
            return services;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            
            if (disposing)
            {
                this.DisposeServices();
            }
            
            this.disposed = true;
        }

        /// <summary>
        /// Setting the cache to null at the end makes any later call return at the guard.
        /// </summary>
        internal void DisposeServices()
        {
            if (this.servicesByType == null)
            {
                return;
            }
            
            // An instance stored under several type names is disposed once per occurrence, so
            // disposables here need to tolerate repeated Dispose calls.
            foreach (var disObject in this.servicesByType.Values.SelectMany(n => n))
            {
                IDisposable dis = disObject as IDisposable;
                if (dis != null)
                {
                    dis.Dispose();
                }
            }

            this.servicesByType.Clear();
            this.servicesByType = null;
        }

        /// <summary>
        /// Passes false, so cached services are not disposed from the finalizer.
        /// </summary>
        ~Services()
        {
            this.Dispose(false);
        }
    }
}
