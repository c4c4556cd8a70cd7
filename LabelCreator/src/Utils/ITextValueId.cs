using System;

namespace LabelCreator.Utils
{
    /// <summary>
    /// Generic interface for settings values that has ID attribute
    /// </summary>
    public interface ITextValueId
    {
        /// <summary>
        /// Set Id property in derived class
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Property setter sets text value in Value property of derived classes
        /// String getter must replace OLD_PARAM_X values with current values
        /// </summary>
        string TextValue { get; set; }

        /// <summary>
        /// Sets text values in Value properies of derived classs.
        /// OLD_PARAM_X values should be saved in string props
        /// </summary>
        void LoadText(string text);

    }
}
