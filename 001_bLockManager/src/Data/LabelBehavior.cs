using System.Linq;
using System.Text.RegularExpressions;
using DraneTra.ClientLibrary.API.v0.DTO.Logs;
using Xamarin.Forms;

namespace bLockManager.Data
{
    /// <summary>
    /// Shows an event of the event log as the label's formatted text: each placeholder {0}..{4}
    /// of its message becomes the matching parameter, and a parameter with a key is a link.
    /// </summary>
    public static class LabelBehavior
    {
        public static readonly BindableProperty FormattedTextProperty =
            BindableProperty.CreateAttached("FormattedText", typeof(object), typeof(LabelBehavior), null, propertyChanged: OnFormattedTextChanged);

        public static object GetFormattedText(BindableObject view) => view.GetValue(FormattedTextProperty);

        public static void SetFormattedText(BindableObject view, object value) => view.SetValue(FormattedTextProperty, value);

        /// <summary>
        /// A link's tap runs the command that the template put on the label's first span (the
        /// page's SelectCmd) with the parameter's key, e.g. "u7" for a user.
        /// </summary>
        private static void OnFormattedTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Label label) || !(newValue is LogDto log))
            {
                return;
            }

            var command = label.FormattedText?.Spans.SelectMany(s => s.GestureRecognizers).OfType<TapGestureRecognizer>().FirstOrDefault()?.Command;
            var parameters = new[] { (log.Param1, log.Param1Key), (log.Param2, log.Param2Key), (log.Param3, log.Param3Key), (log.Param4, log.Param4Key), (log.Param5, log.Param5Key) };
            var text = new FormattedString();
            foreach (var part in Regex.Split(log.LocalizedMessage ?? "", @"(\{[0-4]\})"))
            {
                var match = Regex.Match(part, @"^\{([0-4])\}$");
                if (!match.Success)
                {
                    text.Spans.Add(new Span { Text = part });
                    continue;
                }

                var (value, key) = parameters[int.Parse(match.Groups[1].Value)];
                var span = new Span { Text = value };
                if (!string.IsNullOrEmpty(key))
                {
                    span.TextDecorations = TextDecorations.Underline;
                    span.GestureRecognizers.Add(new TapGestureRecognizer { Command = command, CommandParameter = key });
                }
                text.Spans.Add(span);
            }
            label.FormattedText = text;
        }
    }
}
