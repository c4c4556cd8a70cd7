/*
 * Finds every concrete `ILabelIdGenerator` class in this assembly once, when the type is first
 * used. It maps each class's `LabelIdGeneratorParameter` name to the class, and creates fresh
 * generators on request by that name or for all names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace LabelCreator.LabelIdGenerator
{
    public class LabelIdGeneratorFactory
    {
        static LabelIdGeneratorFactory()
        {
            generators = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            // `ToDictionary` replaces the map created on the line above and uses the default
            // comparer, so name lookups are case-sensitive; two classes with the same parameter
            // name make the type initializer throw.
            generators = Assembly.GetExecutingAssembly().GetTypes()
                .Where(type => typeof(ILabelIdGenerator).IsAssignableFrom(type))
                .Where(type => !type.IsAbstract && !type.IsInterface)
                .Select(type => new { type, attributes = type.GetCustomAttributes(typeof(LabelIdGeneratorParameterAttribute), false) })
                .Select(n => new { n.type, attribute = n.attributes[0] as LabelIdGeneratorParameterAttribute })
                .Select(n => new { n.type, n.attribute.Parameter })
                .ToDictionary(p => p.Parameter, p => p.type);

        }

        private static Dictionary<string, Type> generators;

        public static ILabelIdGenerator CreateInstanceByParameter(string param)
        {
            if (!generators.ContainsKey(param))
                return null;

            // Each call creates a new object, which requires a public parameterless constructor.
            return Activator.CreateInstance(generators[param]) as ILabelIdGenerator;
        }

        public static IEnumerable<ILabelIdGenerator> GetLabelIdGenerators()
        {
            // Runs lazily, producing a new instance for each registered name every time it is
            // enumerated.
            foreach (var attribute in generators.Keys)
            {
                yield return CreateInstanceByParameter(attribute);
            }
        }

    }
}
