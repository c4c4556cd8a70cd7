using System.Collections.Generic;
using LabelCreator.Utils;
using System;
using LabelCreator.Data;

namespace LabelCreator.Models
{
	/// <summary>
	/// Camel-case text transformation model
	/// </summary>
	public class CamelTextTransformationModel : TextParameterGroup
	{
		/// <summary>
		/// Text changed event
		/// </summary>
		public event TextChangedHandler TextChanged;

		/// <summary>
		/// Prefix changed event
		/// </summary>
		public event TextChangedHandler PrefixChanged;



		/// <summary>
		/// Postfix changed event
		/// </summary>
		public event TextChangedHandler PostfixChanged;

		/// <summary>
		/// Result changed event
		/// </summary>
		public event TextChangedHandler ResultChanged;

		/// <summary>
		/// Prefix result changed event
		/// </summary>
		public event TextChangedHandler PrefixResultChanged;

		/// <summary>
		/// Result postfix changed event
		/// </summary>
		public event TextChangedHandler ResultPostfixChanged;

		/// <summary>
		/// Prefix result postfix changed event
		/// </summary>
		public event TextChangedHandler PrefixResultPostfixChanged;

		/// <summary>
		/// Prefix history changed event
		/// </summary>
		public event HistoryChangedHandler PrefixHistoryChanged;

		/// <summary>
		/// Postfix history changed event
		/// </summary>
		public event HistoryChangedHandler PostfixHistoryChanged;


		/// <summary>
		/// Gets the replace characters table.
		/// </summary>
		public TextReplaceTable ReplaceCharsTable { get; private set; }

		/// <summary>
		/// Gets the replace words table.
		/// </summary>
		public TextReplaceTable ReplaceWordsTable { get; private set; }

		/// <summary>
		/// Pattern to be removed during creating camel-case text
		/// </summary>
		public string Pattern
		{
			get => pattern;
			set => SetPattern(value);
		}

		private string pattern = DefaultPattern;

		/// <summary>
		/// Words count to camel case
		/// </summary>
		public int WordsCount
		{
			get => wordsCount;
			set => SetWordsCount(value);
		}

		private readonly TextParameter text;

		private readonly TextParameter prefix;

		private readonly TextParameter postfix;

		private readonly TextParameter result;

		private readonly TextParameter prefixResult;

		private readonly TextParameter resultPostfix;

		private readonly TextParameter prefixResultPostfix;



		private const string DefaultPattern = @"[^a-zA-Z0-9 ]";
		private const int DefaultWordCount = 0;

		/// <summary>
		/// Text value
		/// </summary>
		public string Text
		{
			get => text.TextValue;
			set => text.TextValue = value;
		}

		/// <summary>
		/// Prefix value
		/// </summary>
		public string Prefix
		{
			get => prefix.TextValue;
			set => prefix.TextValue = value;
		}

		public IEnumerable<string> PrefixHistory => prefix.History;

		public IList<string> PrefixHistoryList => prefix.History;

		public string Postfix
		{
			get => postfix.TextValue;
			set => postfix.TextValue = value;
		}

		public IEnumerable<string> PostfixHistory => postfix.History;



		/// <summary>
		/// Camel-case result text
		/// </summary>
		public string Result
		{
			get => result.TextValue;
			set => result.TextValue = value;
		}

		/// <summary>
		/// Prefix followed by the camel-case result
		/// </summary>
		public string PrefixResult
		{
			get => prefixResult.TextValue;
			set => prefixResult.TextValue = value;
		}

		/// <summary>
		/// Camel-case result followed by the postfix
		/// </summary>
		public string ResultPostfix
		{
			get => resultPostfix.TextValue;
			set => resultPostfix.TextValue = value;
		}


		/// <summary>
		/// Prefix camel-case postfix
		/// </summary>
		public string PrefixResultPostfix
		{
			get => prefixResultPostfix.TextValue;
			set => prefixResultPostfix.TextValue = value;
		}

		/// <summary>
		/// Gets the camel case text to be set to property Result
		/// </summary>
		public CamelCaseText CamelCaseText { get; private set; }

		private int wordsCount = DefaultWordCount;

		/// <summary>
		/// Initializes a new instance of the <see cref="CamelTextTransformationModel"/> class.
		/// </summary>
		public CamelTextTransformationModel()
		{
			// Each parameter gets its callback before being added to the group, so later
			// assignments raise events from the start.
			this.text = new TextParameter(nameof(Text), OnTextChanged);
			// Only prefix and postfix keep history; their history events are forwarded as the
			// model's own events.
			this.prefix = new TextParameter(nameof(Prefix), OnPrefixChanged)
			{
				KeepHistory = true
			};

			this.prefix.ComboDataChanged += sender =>
			{
				PrefixHistoryChanged?.Invoke(sender);
			};

			this.postfix = new TextParameter(nameof(Postfix), OnPostfixChanged)
			{
				KeepHistory = true
			};

			this.postfix.ComboDataChanged += sender =>
			{
				PostfixHistoryChanged?.Invoke(sender);
			};

			this.result = new TextParameter(nameof(Result), OnResultChanged);
			this.prefixResult = new TextParameter(nameof(PrefixResult), OnPrefixResultChanged);
			this.resultPostfix = new TextParameter(nameof(ResultPostfix), OnResultPostfixChanged);
			this.prefixResultPostfix = new TextParameter(nameof(PrefixResultPostfix), OnPrefixResultPostfixChanged);

			AddTextParameter(this.text);
			AddTextParameter(this.prefix);
			AddTextParameter(this.postfix);
			AddTextParameter(this.result);
			AddTextParameter(this.prefixResult);
			AddTextParameter(this.resultPostfix);
			AddTextParameter(this.prefixResultPostfix);

			// The tables are created last, so GetReplacedtext uses its null checks to fall back to
			// the plain text if a change arrives before they exist.
			ReplaceCharsTable = new TextReplaceTable();
			ReplaceWordsTable = new TextReplaceTable();
		}

		private void OnTextChanged(object sender, string oldValue, string newValue)
		{
			TextChanged?.Invoke(this, oldValue, newValue);
			// Text changes flow Text -> Result -> PrefixResult, ResultPostfix and
			// PrefixResultPostfix through the change callbacks.
			UpdateResult();
		}

		private void OnPrefixChanged(object sender, string oldValue, string newValue)
		{
			PrefixChanged?.Invoke(this, oldValue, newValue);
			// A prefix change leaves ResultPostfix untouched, since that value does not contain
			// the prefix.
			UpdatePrefixResult();
			UpdatePrefixResultPostfix();
		}

		private void OnPostfixChanged(object sender, string oldValue, string newValue)
		{

			PostfixChanged?.Invoke(this, oldValue, newValue);
			// A postfix change leaves PrefixResult untouched, since that value does not contain
			// the postfix.
			UpdateResultPostfix();
			UpdatePrefixResultPostfix();
		}

		private void UpdateResult() => UpdateResult(false);

		public string GetReplacedtext()
		{
			// Words are replaced before characters, so the word table sees the text before any
			// character replacement; a missing table passes the text through unchanged.
			return ReplaceCharsTable?.ReplaceChars(ReplaceWordsTable?.ReplaceWords(this.Text) ?? this.Text) ?? this.Text;
		}

		private void UpdateResult(bool forceUpdate)
		{
			// The cached camel-case text is rebuilt only when forced or when the source text
			// differs; a pattern or word-count change must force it because the text itself is the
			// same.
			if (forceUpdate || this.CamelCaseText == null || !this.CamelCaseText.SourceText.Equals(this.Text, StringComparison.CurrentCulture))
			{
				this.CamelCaseText = new CamelCaseText(GetReplacedtext(), this.Pattern, this.WordsCount);
			}

			// Assigning Result raises OnResultChanged, which recomputes the three combined values.
			this.Result = this.CamelCaseText.Text;
		}

		public void LoadReplaceWordsTableFromFile(string filename)
		{
			this.ReplaceWordsTable.LoadFromFile(filename);
		}

		public void ClearIgnoredWordsTable()
		{
			this.ReplaceWordsTable.Clear();
		}

		public void ClearReplcaseCharsTable()
		{
			this.ReplaceCharsTable.Clear();
		}


		public void LoadIgnoredWordsTableFromFile(string filename)
		{
			this.ReplaceWordsTable.LoadIgnoredFromFile(filename);
		}

		public void LoadReplcaseCharsTableFromFile(string filename)
		{
			this.ReplaceCharsTable.LoadFromFile(filename);
		}




		/// <summary>
		/// Called when [result changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		private void OnResultChanged(object sender, string oldValue, string newValue)
		{
			ResultChanged?.Invoke(this, oldValue, newValue);
			UpdatePrefixResult();
			UpdateResultPostfix();
			UpdatePrefixResultPostfix();
		}

		private void SetPattern(string value)
		{
			// Setting the same pattern again is ignored so the result is not rebuilt needlessly.
			if (this.pattern != null && this.pattern.Equals(value, StringComparison.InvariantCulture))
			{
				return;
			}

			this.pattern = value;
			UpdateResult(true);
		}


		private void SetWordsCount(int value)
		{
			// An unchanged word count is ignored; any other value, including zero, forces a
			// rebuild.
			if (this.wordsCount == value)
			{
				return;
			}

			this.wordsCount = value;
			UpdateResult(true);
		}


		private void UpdatePrefixResultPostfix()
		{
			// With Prefix "btn", Result "SaveFile" and Postfix "Click" this gives
			// "btnSaveFileClick".
			PrefixResultPostfix = Prefix + Result + Postfix;
		}

		private void UpdateResultPostfix()
		{
			ResultPostfix = Result + Postfix;

		}

		private void UpdatePrefixResult()
		{
			PrefixResult = Prefix + Result;


		}

		private void OnPrefixResultChanged(object sender, string oldValue, string newValue)
		{
			PrefixResultChanged?.Invoke(this, oldValue, newValue);
		}

		private void OnResultPostfixChanged(object sender, string oldValue, string newValue)
		{
			ResultPostfixChanged?.Invoke(this, oldValue, newValue);
		}

		private void OnPrefixResultPostfixChanged(object sender, string oldValue, string newValue)
		{
			PrefixResultPostfixChanged?.Invoke(this, oldValue, newValue);
		}

		public void SetPrefixHistory(IEnumerable<string> history)
		{
			this.prefix?.SetHistory(history);
		}

		public void SetPostfixHistory(IEnumerable<string> history)
		{
			this.postfix?.SetHistory(history);
		}


	}
}
