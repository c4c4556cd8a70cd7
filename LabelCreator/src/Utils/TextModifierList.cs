/*
 * Keeps a separate TextModifier for each linked pair, so one text can belong to several pairs and
 * a change spreads along every pair it belongs to. LinkTexts creates a link and UnLinkTexts
 * removes one. Dispose unsubscribes every modifier, so no text keeps forwarding its changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LabelCreator.Utils
{
    /// <summary>
    /// One text modifier per linked pair of texts.
    /// </summary>
    public class TextModifierList : IDisposable
    {
        private readonly List<TextModifier> textModifiers = new List<TextModifier>();

        /// <summary>
        /// Links two texts; the second takes the first one's text.
        /// </summary>
        public void LinkTexts(IText leadText, IText text)
        {
            // Pairs match in either order, so linking b to a after a to b adds nothing.
            if (leadText == null || text == null || this.FindTextModifier(leadText, text) != null)
            {
                return;
            }

            var textModifier = new TextModifier();
            // The lead is added first because a member that joins takes the first member's text.
            textModifier.AddText(leadText);
            textModifier.AddText(text);
            this.textModifiers.Add(textModifier);
        }

        public void UnLinkTexts(IText text1, IText text2)
        {
            var textModifier = this.FindTextModifier(text1, text2);
            if (textModifier != null)
            {
                textModifier.Clear();
                this.textModifiers.Remove(textModifier);
            }
        }

        public int GetTextModifiersCount(IText text)
        {
            return this.textModifiers.Count(n => n.Contains(text));
        }

        public void Dispose()
        {
            foreach (var textModifier in this.textModifiers)
            {
                textModifier.Clear();
            }

            this.textModifiers.Clear();
        }

        private TextModifier FindTextModifier(IText text1, IText text2)
        {
            return this.textModifiers.FirstOrDefault(n => n.Contains(text1) && n.Contains(text2));
        }
    }
}
