/*
 * Marks a label id generator class with the name under which `LabelIdGeneratorFactory` registers
 * it and creates it.
 */
using System;

namespace LabelCreator.LabelIdGenerator
{
    [AttributeUsage(AttributeTargets.Class)]
    public class LabelIdGeneratorParameterAttribute : Attribute
    {
        public string Parameter { get; set; }

        public LabelIdGeneratorParameterAttribute(string parameter)
        {
            Parameter = parameter;
        }
    }
}
