/*
 * Mirrors a text control's text to an external view identified by Id. Changes that the base
 * control reports through UpdateExternalText reach Callback only when they differ from
 * ControlText, the last text known on both sides, and text arriving from the view is stored
 * through SetTextFromControl.
 */
using LabelCreator.Controls;
using System;
using System.Threading.Tasks;

namespace LabelCreatorEdge.Controls
{
    public class TextControlElectron : TextControl, IElectronTextControl
    {
        public string Id { get; private set; }

        public Func<object, Task<object>> Callback { get; private set; }

        public string ControlText { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextControlElectron" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="callback">The callback.</param>
        /// <exception cref="System.ArgumentNullException">
        /// id
        /// or
        /// callback
        /// </exception>
        public TextControlElectron(string id, Func<object, Task<object>> callback)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));

            Callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        protected override void UpdateExternalText()
        {
            // Ordinal, case-sensitive comparison; the callback gets the control itself and its
            // task is not awaited.
            if (string.Equals(ControlText, Text))
                return;

            ControlText = Text;

            Callback(this);
        }

        public void SetTextFromControl(string text)
        {
            // Recording the text before assigning Text keeps a following UpdateExternalText from
            // echoing it back.
            ControlText = text;

            Text = text;
        }
    }
}
