using System.Collections.Generic;

namespace LabelCreator.Utils
{
    /// <summary>
    /// Allows to specify parameters in estimator text
    /// </summary>
    public interface ITextParameters
    {
        /// <summary>
        /// TextParameters where key is parameter name (for example ##PARAMNAME##)
        /// </summary>
        /// <returns>Text parameters dictionary</returns>
        IDictionary<string, TextParameter> GetTextParameters();
    }
}
