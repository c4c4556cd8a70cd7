/*
 * Splits a string into letter-or-digit words, each given as inclusive start and end indexes. All
 * methods share one Position cursor: GetNextWord skips punctuation and whitespace, then consumes a
 * word, and GetAllWords repeats until a span comes back empty.
 */
using System;
using System.Collections.Generic;

namespace LabelCreator.Utils
{

	internal class WordsParser
	{
		private readonly int length;
		private readonly string text;
		internal int Position { get; private set; }

		internal IEnumerable<WordStartEnd> GetAllWords()
		{
			while (true)
			{
				WordStartEnd wordStartEnd = GetNextWord();
				if (wordStartEnd.IsEmpty())
				{
					break;
				}

				yield return wordStartEnd;
			}
		}

		internal WordsParser(string text)
		{
			this.text = text ?? throw new ArgumentNullException(nameof(text));
			length = this.text.Length;
		}


		internal char GetChar()
		{
			if (this.Position >= length)
			{
				return (char)0;
			}

			return text[this.Position++];
		}

		internal WordStartEnd GetNextWord()
		{
			ParseWhiteSpace();
			int position = this.Position;

			ParseWord();

			// At end of input End is Start minus one, which marks the span empty. For example,
			// "ab, c" yields (0,1), then (4,4), then (5,4).
			return new WordStartEnd(position, this.Position - 1);
		}

		internal void ParseWord()
		{
			while (this.Position < length && IsWordChar(text[this.Position]))
			{
				this.Position++;
			}
		}

		internal void ParseWhiteSpace()
		{
			while (this.Position < length && IsNonWordChar(text[this.Position]))
			{
				this.Position++;
			}
		}

		internal bool Finished()
		{
			return this.Position >= length;
		}


		internal static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c);
		}

		/// <summary>
		/// A character in neither class, such as '+', stops both loops. So "a+b" yields only (0,0).
		/// </summary>
		internal static bool IsNonWordChar(char c)
		{
			return char.IsPunctuation(c) || char.IsWhiteSpace(c);
		}
	}

	internal struct WordStartEnd
	{
		internal int Start { get; private set; }
		internal int End { get; private set; }

		internal WordStartEnd(int start, int end)
		{
			this.Start = start;
			this.End = end;
		}

		internal bool IsEmpty()
		{
			return Start > End;
		}
	}
}
