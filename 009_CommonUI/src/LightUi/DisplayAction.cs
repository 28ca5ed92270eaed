/*
 * Pairs a display text with the action it runs; ToString returns the text so list controls show
 * it.
 */
using System;

namespace CommonUI.LightUi
{
    public class DisplayAction
    {
        public DisplayAction(string text, Action action)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; private set; }

        public Action Action { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
