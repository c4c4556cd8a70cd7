/*
 * Picks a label id generator from the `IsLastLabelSerial` flag in the parameters and lets it
 * produce the id. The generator is created through `LabelIdGeneratorFactory` and kept until the
 * flag changes.
 */
using System.Collections.Generic;
using LabelCreator.Utils;

namespace LabelCreator.LabelIdGenerator
{
    [LabelIdGeneratorParameter("LabelIdGeneratorAuto")]
    public class LabelIdGeneratorAuto : ILabelIdGenerator, ILocalizedLabel
    {
        private bool isSerial;
        private ILabelIdGenerator generator;

        public string GenerateLabelId(IDictionary<string, object> parameters)
        {
            // Gives an empty string when the factory returns no generator.
            return GetLabelIdGenerator(parameters)?.GenerateLabelId(parameters) ?? string.Empty;
        }

        private ILabelIdGenerator GetLabelIdGenerator(IDictionary<string, object> parameters)
        {
            var newIsSerial = DictionaryUtils.GetBoolValueOrFalse(parameters, "IsLastLabelSerial");
            // For example, the first call with the flag missing creates the text generator, and a
            // later call with the flag true replaces it with the serial generator.
            if (isSerial != newIsSerial || generator == null)
            {
                isSerial = newIsSerial;

                generator = LabelIdGeneratorFactory.CreateInstanceByParameter(
                    isSerial
                        ? "LabelIdGeneratorSerial"
                        : "LabelIdGeneratorFromText");
            }

            return generator;
        }

        public string LabelText { get; } = "Auto detect";
        public string HelpText { get; } = "Generate label Id based on last label in a label file";
    }
}
