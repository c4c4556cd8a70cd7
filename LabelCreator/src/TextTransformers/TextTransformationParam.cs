/*
 * Holds named text values, looked up without regard to case, and transformers that join the Text,
 * Prefix and Postfix entries in fixed orders.
 */
using System;
using System.Collections.Generic;

namespace LabelCreator.TextTransformers
{
	public class TextTransformerParameters
	{
		private readonly Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string this[string index]
		{
			get
			{
				// A missing key yields an empty string rather than throwing, so with no Prefix set
				// the prefix transformer returns just the text. Defined tells an absent key from
				// one set to empty.
				if (!parameters.TryGetValue(index, out string value))
				{
					value = string.Empty;
				}

				return value;
			}
			set => parameters[index] = value;
		}


		public bool Defined(string index) => parameters.ContainsKey(index);
	}

	internal class TextTransformerPostfix : ITextTransformer
	{
		public string TransformText(TextTransformerParameters parameters)
		{
			return parameters["Text"] + parameters["Postfix"];
		}
	}

	public class TextTransformerPrefix : ITextTransformer
	{
		public string TransformText(TextTransformerParameters parameters)
		{
			return parameters["Prefix"] + parameters["Text"];
		}
	}

	internal class TextTransformerPrefixPostfix : ITextTransformer
	{
		public string TransformText(TextTransformerParameters parameters)
		{
			return parameters["Prefix"] + parameters["Text"] + parameters["Postfix"];
		}
	}
}
