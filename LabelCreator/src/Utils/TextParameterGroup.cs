using LabelCreator.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LabelCreator.Utils
{
    /// <summary>
    /// A model's text parameters, keyed by Id ignoring case.
    /// </summary>
    public class TextParameterGroup : ITextParameters
    {
        private readonly Dictionary<string, TextParameter> textParameters = new Dictionary<string, TextParameter>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True after a parameter is added, until ResetParametersUpdated.
        /// </summary>
        public bool ParametersUpdated { get; private set; }

        public void AddTextParameter(TextParameter textParameter)
        {
            this.textParameters[textParameter.Id] = textParameter;
            this.ParametersUpdated = true;
        }

        public IDictionary<string, TextParameter> GetTextParameters()
        {
            return this.textParameters;
        }

        public void ResetParametersUpdated()
        {
            this.ParametersUpdated = false;
        }

        public void SetLabelCreatorTextValue(LabelCreatorText labelCreatorText)
        {
            foreach (var textParameter in this.textParameters.Values)
            {
                labelCreatorText.SetValue(textParameter.Id, textParameter.TextValue);
            }
        }

        public void LoadLabelCreatorText(LabelCreatorText labelCreatorText)
        {
            // Loading LabelFileId adds language parameters, so each pass works on a copy and a new
            // pass loads the parameters added meanwhile.
            var loaded = new HashSet<TextParameter>();
            List<TextParameter> parameters = this.textParameters.Values.ToList();
            while (parameters.Count > 0)
            {
                foreach (var textParameter in parameters)
                {
                    loaded.Add(textParameter);
                    // A missing value (an item saved without this text) leaves the text as it is.
                    string value = labelCreatorText.GetValue(textParameter.Id);
                    if (value != null)
                    {
                        textParameter.LoadText(value);
                    }
                }

                parameters = this.textParameters.Values.Where(n => !loaded.Contains(n)).ToList();
            }
        }
    }
}
