/*
 * Exceptions thrown by AxLabel when a label line, label id, label text or description fails its
 * checks; each holds only a message built from the rejected input.
 */
using System;

namespace LabelCreator.D365
{
    [Serializable]
    public class WrongLabelException : Exception
    {
        public WrongLabelException(string wrongLabel)
            : base($"Wrong label string '{wrongLabel}'")
        { }
    }

    [Serializable]
    public class WrongLabelIdException : Exception
    {
        public WrongLabelIdException(string wrongLabelId)
            : base($"Wrong label Id '{wrongLabelId}'")
        { }
    }

    [Serializable]
    public class EmptyLabelTextException : Exception
    {
        /// <summary>
        /// Thrown by AxLabel.Validate when Text is null, empty or only white space.
        /// </summary>
        public EmptyLabelTextException()
            : base($"Empty label text")
        { }
    }

    [Serializable]
    public class WrongLabelDescription : Exception
    {
        public WrongLabelDescription (string wrongDescription)
            :base($"Wrong label description '{wrongDescription}'")
        { }
    }
}
