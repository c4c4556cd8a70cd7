/*
 * Describes how to produce one registered service. The base class builds the type by reflection,
 * preferring a public parameterless constructor and otherwise using one that takes a single
 * `IServiceProvider`. The subclasses choose what gets produced: a separate implementation type
 * built the same way, the result of a factory delegate called on every request, or one fixed
 * instance returned each time. The constructor choice is found once and reused for later calls.
 */
using System;
using System.Linq;
using System.Reflection;

namespace LabelCreator.LabelCreatorServices
{
    public class LabelCreatorServiceType
    {
        /// <summary>
        /// Set by `InitializeConstructor`; at most one of these two is used, and the parameterless
        /// one wins when both exist.
        /// </summary>
        protected ConstructorInfo parameterLessCtor;
        protected ConstructorInfo servicesCtor;
        protected bool isConstructorInitialized;

        public Type Type { get;  }

        public LabelCreatorServiceType(Type type)
        {
            Type = type;
        }

        public virtual object CreateInstance(IServiceProvider serviceProvider)
        {
            return CreateInstanceInternal(Type, serviceProvider);
        }

        /// <summary>
        /// The constructor lookup is cached on this object, so every call on a given registration
        /// must pass the same type, as each subclass here does.
        /// </summary>
        protected object CreateInstanceInternal(Type type, IServiceProvider serviceProvider)
        {
            if (!isConstructorInitialized)
            {
                // If the lookup throws, the flag stays false, so the next call searches again and
                // throws again.
                InitializeConstructor(type);
            }

            if (parameterLessCtor != null)
            {
                return Activator.CreateInstance(type);
            }

            if (servicesCtor != null)
            {
                // The provider passed in is handed to the new object's constructor.
                return Activator.CreateInstance(type, new object[] { serviceProvider });
            }

            throw new Exception($"No suitable constructor found for {type.FullName}");
        }

        protected void InitializeConstructor(Type type)
        {
            // Only public instance constructors are considered.
            var constructors = type.GetConstructors();
            this.parameterLessCtor = constructors.SingleOrDefault(c => c.GetParameters().Length == 0);
            if (this.parameterLessCtor == null)
            {
                Type serviceProviderType = typeof(IServiceProvider);
                // The single parameter must be exactly `IServiceProvider`; a parameter of a
                // derived or wider type does not match.
                this.servicesCtor = constructors.SingleOrDefault(c => c.GetParameters().Length == 1 && c.GetParameters().Single().ParameterType == serviceProviderType);
                if (this.servicesCtor == null)
                {
                    throw new Exception($"No suitable constructor found for {type.FullName}");
                }
            }

            this.isConstructorInitialized = true;
        }
    }

    public class LabelCreatorServiceType<T> : LabelCreatorServiceType where T : class
    {
        public LabelCreatorServiceType() : base(typeof(T))
        {
        }
    }

    public class LabelCreatorServiceTypeImplementation<T> : LabelCreatorServiceType where T : class
    {
        public Type ImplementationType { get; }

        public LabelCreatorServiceTypeImplementation(Type implementationType) : base(typeof(T))
        {
            ImplementationType = implementationType;
        }

        /// <summary>
        /// Unlike the base class, the object is built from the implementation type, while `Type`
        /// still names the service type.
        /// </summary>
        public override object CreateInstance(IServiceProvider serviceProvider)
        {
            return CreateInstanceInternal(ImplementationType, serviceProvider);
        }
    }

    public class LabelCreatorServiceTypeImplementationFactory<T> : LabelCreatorServiceType where T : class
    {

        public Func<IServiceProvider, T> ImplementationFactory { get; }

        public LabelCreatorServiceTypeImplementationFactory(Func<IServiceProvider, T> implementationFactory)
            : base(typeof(T))
        {
            ImplementationFactory = implementationFactory;
        }

        public override object CreateInstance(IServiceProvider serviceProvider)
        {
            // The delegate runs on every request, so whether instances are shared depends on the
            // factory.
            return ImplementationFactory.Invoke(serviceProvider);
        }
    }

    public class LabelCreatorServiceTypeInstance<T> : LabelCreatorServiceType<T> where T : class
    {
        private readonly T instance;

        public LabelCreatorServiceTypeInstance(T instance)
        {
            this.instance = instance;
        }

        /// <summary>
        /// The same stored instance is returned on every call, and the provider is ignored.
        /// </summary>
        public override object CreateInstance(IServiceProvider serviceProvider)
        {
            return instance;
        }
    }
}
