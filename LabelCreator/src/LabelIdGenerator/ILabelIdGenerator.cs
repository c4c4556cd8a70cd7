using System.Collections.Generic;

namespace LabelCreator.LabelIdGenerator
{
    /// <summary>
    /// The parameters dictionary carries the generation policy, the label text and the prefix.
    /// </summary>
    public interface ILabelIdGenerator
    {
        /// <summary>
        /// Method generates LabelId
        /// </summary>
        /// <param name="parameters">parameters for generation: SerialGenerationPolicy - generate serial number; text - label text; prefix - label prefix</param>
        /// <returns></returns>
        string GenerateLabelId(IDictionary<string, object> parameters);
    }
}
