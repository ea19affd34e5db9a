// Stand-in for the phone's screen (a renderer): prints the current page as text, its visible
// elements numbered, with alerts and dialogs on top, and carries out the user's input on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microcharts.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace bLockManager.Host
{
    public class Screen
    {
        private readonly App app;
        private readonly List<AlertArguments> alerts = new List<AlertArguments>();
        private readonly List<string> handedOn = new List<string>();
        private readonly List<Action<string>> actions = new List<Action<string>>();
        private StringBuilder text;
        private Page shown;

        public Screen(App app)
        {
            this.app = app;
            // Only alerts are caught here; action sheets and prompts, which Xamarin.Forms sends
            // under other message names, never reach this screen, so the tasks that wait for their
            // answers are never completed.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, alert) => alerts.Add(alert));
            Xamarin.Essentials.Platform.HandOff = line => handedOn.Add(line);
        }

        /// <summary>
        /// The input of one line: an alert's button, back, menu, refresh, import FILE, resume, or N (tap
        /// element N) and N text (type into it or choose from it).
        /// </summary>
        public string Handle(string line)
        {
            line = line.Trim();
            var alert = alerts.FirstOrDefault();
            if (alert != null)
            {
                if (!string.Equals(line, alert.Cancel, StringComparison.OrdinalIgnoreCase) && !string.Equals(line, alert.Accept, StringComparison.OrdinalIgnoreCase))
                    return $"Answer the alert with {string.Join(" or ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}.";
                alerts.Remove(alert);
                alert.SetResult(string.Equals(line, alert.Accept, StringComparison.OrdinalIgnoreCase));
                return null;
            }

            if (line.Length == 0)
                return null;
            var word = line.Split(' ')[0];
            var rest = line.Length > word.Length ? line.Substring(word.Length + 1) : null;
            switch (word)
            {
                case "back":
                    app.NavigationService.GoBackAsync();
                    return null;
                case "menu":
                    if (app.MainPage is FlyoutPage flyout)
                        flyout.IsPresented = !flyout.IsPresented;
                    return null;
                case "import":
                    Platform.Import(app, rest ?? "");
                    return null;
                case "resume":
                    app.SendResume();
                    return null;
                case "refresh":
                    // The user pulls the page's list down.
                    if (Descendants(CurrentPage()).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled) is ListView pulled)
                        pulled.BeginRefresh();
                    return null;
            }
            if (int.TryParse(word, out var number) && number >= 1 && number <= actions.Count)
            {
                actions[number - 1](rest);
                return null;
            }
            return "Type N to tap element N, N text to type into it, back, menu, refresh, import FILE, resume or quit.";
        }

        public string Render()
        {
            text = new StringBuilder();
            actions.Clear();
            var page = CurrentPage();
            EnablePages(app.MainPage);
            foreach (var modal in app.MainPage.Navigation.ModalStack)
                EnablePages(modal);
            // Appearing and Disappearing are sent only when a render finds a different page on
            // top, not at the moment of navigation as on a phone, and only to the innermost page
            // that Resolve picks.
            if (page != shown)
            {
                shown?.SendDisappearing();
                page.SendAppearing();
                shown = page;
            }

            text.AppendLine($"== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ==");
            foreach (var item in page.ToolbarItems)
                Add($"<{item.Text}>", _ => ((IMenuItemController)item).Activate());
            if (NavigationPage.GetTitleView(page) is View titleView)
                Visit(titleView);
            if (page is ContentPage content)
                Visit(content.Content);
            if (app.MainPage is FlyoutPage flyout && !flyout.IsPresented && app.MainPage.Navigation.ModalStack.Count == 0)
                text.AppendLine("(menu: type menu)");

            foreach (var line in handedOn)
                text.AppendLine($"[handed to the phone] {line}");
            handedOn.Clear();
            var alert = alerts.FirstOrDefault();
            if (alert != null)
                text.AppendLine($"[alert] {alert.Title}: {alert.Message} [{string.Join("] [", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]");
            return text.ToString();
        }

        private Page CurrentPage()
        {
            var modal = app.MainPage.Navigation.ModalStack.LastOrDefault();
            return Resolve(modal ?? app.MainPage);
        }

        private static Page Resolve(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    // While the menu is presented, only the flyout is rendered, not the detail
                    // that a phone shows beside or behind it.
                    return flyout.IsPresented || flyout.Detail == null ? flyout.Flyout : Resolve(flyout.Detail);
                case NavigationPage navigation:
                    return Resolve(navigation.CurrentPage);
                default:
                    return page;
            }
        }

        /// <summary>
        /// A renderer marks the pages it shows as platform-enabled; Xamarin.Forms holds back
        /// their alerts until then.
        /// </summary>
        private static void EnablePages(Page page)
        {
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            if (page is FlyoutPage flyout)
            {
                EnablePages(flyout.Flyout);
                EnablePages(flyout.Detail);
            }
            if (page is NavigationPage navigation)
                foreach (var child in navigation.Navigation.NavigationStack)
                    EnablePages(child);
        }

        private void Add(string line, Action<string> action)
        {
            actions.Add(action);
            text.AppendLine($"{actions.Count,3}  {line}");
        }

        private void Visit(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is View view && !(element is Label) && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
            {
                // A tappable area with nothing in it only repeats a button beside it.
                if (Texts(view) is string inside && inside.Length > 0)
                    Add($"[{inside}]", _ => tap.SendTapped(view));
                return;
            }
            switch (element)
            {
                case Label label:
                    VisitLabel(label);
                    return;
                case Button button:
                    Add($"[{button.Text}]", _ => button.SendClicked());
                    return;
                case Image image when image.Source is FileImageSource file && !string.IsNullOrEmpty(file.File):
                    // A faded image (as the lock's handle not in use) is marked so.
                    Add(image.Opacity < 0.5 ? $"({file.File}, faded)" : $"({file.File})", _ => { });
                    return;
                case ImageButton imageButton:
                    Add($"[{(imageButton.Source as FileImageSource)?.File ?? "image"}]", _ => ((IButtonController)imageButton).SendClicked());
                    return;
                case SearchBar search:
                    Add($"{search.Placeholder ?? "Search"}: {search.Text}", value =>
                    {
                        search.Text = value;
                        search.OnSearchButtonPressed();
                    });
                    return;
                case Entry entry:
                    Add($"{entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}_", value =>
                    {
                        entry.Text = value;
                        entry.SendCompleted();
                    });
                    return;
                case Editor editor:
                    // Unlike the entry above, typing into an editor only sets its text and never
                    // raises Completed, which a phone raises when the editor loses focus.
                    Add($"{editor.Placeholder}: {editor.Text}_", value => editor.Text = value);
                    return;
                case Switch toggle:
                    Add(toggle.IsToggled ? "(on)" : "(off)", _ => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case CheckBox box:
                    Add(box.IsChecked ? "[x]" : "[ ]", _ => box.IsChecked = !box.IsChecked);
                    return;
                case Picker picker:
                    var choices = Enumerable.Range(0, picker.Items.Count).Select(i => picker.Items[i]).ToList();
                    Add($"{picker.Title}: {(picker.SelectedIndex >= 0 ? choices[picker.SelectedIndex] : "-")} (choose: {string.Join(", ", choices)})", value =>
                    {
                        var index = choices.FindIndex(c => string.Equals(c, value, StringComparison.OrdinalIgnoreCase));
                        if (index >= 0)
                            picker.SelectedIndex = index;
                    });
                    return;
                case DatePicker date:
                    Add($"date: {date.Date.ToString(date.Format ?? "d", CultureInfo.CurrentCulture)}", value =>
                    {
                        if (DateTime.TryParse(value, out var parsed))
                            date.Date = parsed;
                    });
                    return;
                case TimePicker time:
                    Add($"time: {time.Time:hh\\:mm}", value =>
                    {
                        if (TimeSpan.TryParse(value, out var parsed))
                            time.Time = parsed;
                    });
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        text.AppendLine("     (busy)");
                    return;
                case ChartView chart:
                    if (chart.Chart != null)
                        Add($"[chart] {string.Join(", ", chart.Chart.Entries.Select(e => $"{e.Label} {e.ValueLabel ?? e.Value.ToString()}".Trim()))}", _ => { });
                    return;
                case ListView list:
                    VisitList(list);
                    return;
                case CollectionView collection:
                    foreach (var item in collection.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                    {
                        var row = collection.ItemTemplate?.CreateContent() is ViewCell cell ? cell.View : collection.ItemTemplate?.CreateContent() as View;
                        if (row != null)
                            row.BindingContext = item;
                        // A tap sets SelectedItem whatever the view's SelectionMode is, whereas on
                        // a phone a collection left at SelectionMode None selects nothing when
                        // tapped.
                        Add($"* {(row == null ? item.ToString() : Texts(row))}", _ => collection.SelectedItem = item);
                    }
                    return;
            }
            foreach (var child in ((IElementController)element)?.LogicalChildren ?? Enumerable.Empty<Element>())
                Visit(child);
        }

        private void VisitLabel(Label label)
        {
            var value = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            var tap = label.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (tap != null)
                    Add($"[{value}]", _ => tap.SendTapped(label));
                else
                    Add(value, _ => { });
            }
            VisitLinks(label);
        }

        private void VisitLinks(Label label)
        {
            foreach (var span in label.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                if (span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer link && !string.IsNullOrEmpty(span.Text))
                    Add($"  link: {span.Text}", _ => link.SendTapped(label));
        }

        private void VisitList(ListView list)
        {
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < rows.Count; g++)
                {
                    var group = rows.GetGroup(g);
                    if (group.HeaderContent is Cell header)
                        VisitRow(header, null);
                    for (var i = 0; i < group.Count; i++)
                    {
                        var (groupIndex, index) = (g, i);
                        VisitRow(group[i], () => list.NotifyRowTapped(groupIndex, index, group[index]));
                    }
                }
                return;
            }
            for (var i = 0; i < rows.Count; i++)
            {
                var index = i;
                VisitRow(rows[i], () => list.NotifyRowTapped(index, rows[index]));
            }
        }

        /// <summary>
        /// A list row is one element (tapping it taps the row); its own entries, pickers, switches,
        /// check boxes and tappable parts are elements of their own.
        /// </summary>
        private void VisitRow(Cell cell, Action tap)
        {
            var view = (cell as ViewCell)?.View;
            var line = view != null ? Texts(view) : (cell as TextCell)?.Text;
            if (tap != null)
                Add($"* {line}", _ => tap());
            else if (!string.IsNullOrWhiteSpace(line))
                text.AppendLine($"     {line}");
            if (view != null)
                foreach (var part in Descendants(view).Where(e => e is Entry || e is Picker || e is Switch || e is CheckBox || (e is View v && v != view && v.GestureRecognizers.Count > 0)))
                    Visit(part);
            foreach (var label in view == null ? Enumerable.Empty<Label>() : Descendants(view).OfType<Label>())
                VisitLinks(label);
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return child;
                foreach (var inner in Descendants(child))
                    yield return inner;
            }
        }

        /// <summary>
        /// The texts shown inside a view, one after the other.
        /// </summary>
        private static string Texts(View view)
        {
            var parts = new List<string>();
            foreach (var element in new[] { (Element)view }.Concat(Descendants(view)))
            {
                switch (element)
                {
                    case Label label:
                        parts.Add(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
                        break;
                    case Button button:
                        parts.Add($"[{button.Text}]");
                        break;
                    case Entry entry:
                        parts.Add(entry.Text);
                        break;
                    case Image image when image.Source is FileImageSource file:
                        parts.Add($"({file.File})");
                        break;
                }
            }
            return string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }
    }
}
