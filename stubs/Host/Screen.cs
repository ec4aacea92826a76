// Stands in for the phone platform's screen: what the renderers would draw, printed as text.
// Every thing a person can read or use gets a number the commands refer to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace PhoneStandIn
{
    /// <summary>One numbered thing on the printed screen.</summary>
    sealed class Target
    {
        public string Kind;
        public string Name;
        public Element Element;
        public ListView List;
        public int Group;
        public int Index;
        public Cell Cell;
    }

    static class ScreenText
    {
        public static string LabelText(Label label)
        {
            // Formatted text becomes the span texts joined with nothing between them; the fonts,
            // colours and other span formatting a real renderer draws are dropped.
            if (label.FormattedText != null && label.FormattedText.Spans.Count > 0)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text;
        }

        public static string OneLine(string text)
        {
            if (text == null)
                return "";
            return string.Join(" / ", text.Replace("\r", "").Split('\n').Select(s => s.Trim()).Where(s => s.Length > 0));
        }

        public static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case null:
                    return "";
                default:
                    return source.GetType().Name;
            }
        }

        public static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
    }

    public sealed partial class PhoneHost
    {
        List<Target> targets = new List<Target>();
        /// <summary>The lists the last screen printed, rows or not.</summary>
        List<ListView> lists = new List<ListView>();
        readonly List<string> notices = new List<string>();
        /// <summary>
        /// Each list prints and numbers only its first 100 rows, counted across all groups
        /// together, then a line with how many are left out; a real ListView lets the person scroll
        /// to every row.
        /// </summary>
        const int MaxRows = 100;

        sealed class Printer
        {
            public readonly StringBuilder Text = new StringBuilder();
            public readonly List<Target> Targets = new List<Target>();
            public readonly List<ListView> Lists = new List<ListView>();

            public void Line(int indent, string text) => Text.Append(' ', indent * 2).AppendLine(text);

            public void Item(int indent, string kind, string text, Target target)
            {
                target.Kind = target.Kind ?? kind;
                Targets.Add(target);
                Line(indent, "[" + Targets.Count + "] " + kind + ": " + text);
            }
        }

        string BuildScreen()
        {
            var printer = new Printer();
            var top = TopRoot;
            if (top == null)
                printer.Line(0, "(no page)");
            else
            {
                int modals = app.NavigationProxy.ModalStack.Count;
                if (modals > 0)
                    printer.Line(0, "(modal page" + (modals > 1 ? ", " + modals + " deep" : "") + ")");
                PrintPage(printer, top, new List<Page>());
            }
            if (dialogs.Count > 0)
            {
                var dialog = dialogs[0];
                printer.Line(0, "");
                printer.Line(0, "-- " + dialog.Kind + ": " + (dialog.Title ?? "") + " --");
                if (!string.IsNullOrEmpty(dialog.Message))
                    foreach (var line in dialog.Message.Replace("\r", "").Split('\n'))
                        printer.Line(1, line);
                for (int i = 0; i < dialog.Choices.Count; i++)
                    printer.Line(1, "(" + (i + 1) + ") " + dialog.Choices[i]);
                printer.Line(1, dialog.Hint ?? (dialog.TakesText ? "answer with: answer <text> | cancel" : "answer with: answer <choice or number> | cancel"));
                if (dialogs.Count > 1)
                    printer.Line(1, "(" + (dialogs.Count - 1) + " more waiting)");
            }
            if (notices.Count > 0)
            {
                printer.Line(0, "");
                printer.Line(0, "-- device --");
                foreach (var notice in notices)
                    printer.Line(1, notice);
            }
            targets = printer.Targets;
            lists = printer.Lists;
            return printer.Text.ToString();
        }

        void PrintPage(Printer printer, Page page, List<Page> outer)
        {
            if (page == null)
                return;
            var inside = outer.Concat(new[] { page }).ToList();
            switch (page)
            {
                case NavigationPage navigation:
                    PrintPage(printer, navigation.CurrentPage, inside);
                    return;
                case FlyoutPage flyout:
                    if (FlyoutShown(flyout, tablet))
                    {
                        printer.Line(0, tablet ? "---- split view: list ----" : "---- flyout ----");
                        PrintPage(printer, flyout.Flyout, inside);
                        printer.Line(0, tablet ? "---- split view: detail ----" : "---- detail ----");
                    }
                    PrintPage(printer, flyout.Detail, inside);
                    return;
                case TabbedPage tabs:
                    foreach (var child in tabs.Children)
                        printer.Item(0, "tab", (child.Title ?? child.GetType().Name) + (child == tabs.CurrentPage ? " (selected)" : ""), new Target { Kind = "tab", Element = child, Name = child.Title });
                    PrintPage(printer, tabs.CurrentPage, inside);
                    return;
                case CarouselPage carousel:
                    foreach (var child in carousel.Children)
                        printer.Item(0, "tab", (child.Title ?? child.GetType().Name) + (child == carousel.CurrentPage ? " (selected)" : ""), new Target { Kind = "tab", Element = child, Name = child.Title });
                    PrintPage(printer, carousel.CurrentPage, inside);
                    return;
            }

            string header = "== " + (string.IsNullOrEmpty(page.Title) ? "(no title)" : page.Title) + "  [" + page.GetType().Name + "] ==";
            var navigationPage = outer.OfType<NavigationPage>().LastOrDefault();
            if (navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
            {
                var stack = navigationPage.Navigation.NavigationStack;
                var previous = stack[stack.Count - 2];
                header += "  (back to: " + (previous.Title ?? previous.GetType().Name) + ")";
            }
            printer.Line(0, header);

            var tools = new List<ToolbarItem>();
            foreach (var p in inside)
                tools.AddRange(p.ToolbarItems);
            if (tools.Count > 0)
            {
                var line = new StringBuilder("toolbar:");
                foreach (var tool in tools)
                {
                    printer.Targets.Add(new Target { Kind = "toolbar", Element = tool, Name = tool.Text });
                    line.Append(" [" + printer.Targets.Count + "] " + (tool.Text ?? ScreenText.SourceName(tool.IconImageSource)) + (tool.IsEnabled ? "" : " (disabled)"));
                }
                printer.Line(0, line.ToString());
            }

            if (page is ContentPage content)
                PrintView(printer, content.Content, 0, false);
            else
                foreach (var child in ((IElementController)page).LogicalChildren.OfType<View>())
                    PrintView(printer, child, 0, false);
        }

        static IEnumerable<View> Children(View view)
        {
            var children = ((IElementController)view).LogicalChildren.OfType<View>();
            if (view is Grid)
                children = children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c)).ToList();
            return children;
        }

        /// <summary>Prints a view and what it holds; inRow prints only what can be used (the row line has the texts).</summary>
        void PrintView(Printer printer, View view, int indent, bool inRow)
        {
            if (view == null || !view.IsVisible)
                return;
            bool tap = ScreenText.HasTap(view);
            var target = new Target { Element = view };
            switch (view)
            {
                case Label label:
                    {
                        string text = ScreenText.OneLine(ScreenText.LabelText(label));
                        target.Name = text;
                        if (tap)
                            printer.Item(indent, "label(tap)", text, target);
                        else if (!inRow && text.Length > 0)
                            printer.Item(indent, "label", text, target);
                        return;
                    }
                case Button button:
                    {
                        string text = ScreenText.OneLine(button.Text);
                        if (text.Length == 0)
                            text = "(picture " + ScreenText.SourceName(button.ImageSource) + ")";
                        target.Name = button.Text;
                        printer.Item(indent, "button", text + (button.IsEnabled ? "" : " (disabled)"), target);
                        return;
                    }
                case ImageButton imageButton:
                    target.Name = ScreenText.SourceName(imageButton.Source);
                    printer.Item(indent, "imagebutton", target.Name + (imageButton.IsEnabled ? "" : " (disabled)"), target);
                    return;
                case SearchBar search:
                    target.Name = search.Placeholder;
                    printer.Item(indent, "search", Field(search.Text, search.Placeholder, false), target);
                    return;
                case Entry entry:
                    target.Name = entry.Placeholder;
                    printer.Item(indent, entry.IsPassword ? "entry(password)" : "entry", Field(entry.Text, entry.Placeholder, entry.IsPassword) + (entry.IsEnabled && !entry.IsReadOnly ? "" : " (read-only)"), target);
                    return;
                case Editor editor:
                    target.Name = editor.Placeholder;
                    printer.Item(indent, "editor", Field(editor.Text, editor.Placeholder, false) + (editor.IsEnabled && !editor.IsReadOnly ? "" : " (read-only)"), target);
                    return;
                case Switch toggle:
                    printer.Item(indent, "switch", toggle.IsToggled ? "on" : "off", target);
                    return;
                case CheckBox check:
                    printer.Item(indent, "checkbox", check.IsChecked ? "on" : "off", target);
                    return;
                case Picker picker:
                    {
                        target.Name = picker.Title;
                        string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                        printer.Item(indent, "picker", (string.IsNullOrEmpty(picker.Title) ? "" : "\"" + picker.Title + "\" ") + selected + " (" + picker.Items.Count + " items)" + (picker.IsEnabled ? "" : " (disabled)"), target);
                        return;
                    }
                case DatePicker date:
                    // The date always prints as yyyy-MM-dd and the time on the next case as hh:mm,
                    // ignoring the pickers' Format property, which the real renderers apply
                    // (default "d" and "t").
                    printer.Item(indent, "date", date.Date.ToString("yyyy-MM-dd"), target);
                    return;
                case TimePicker time:
                    printer.Item(indent, "time", time.Time.ToString(@"hh\:mm"), target);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        printer.Line(indent, "(busy)");
                    return;
                case ProgressBar progress:
                    // A progress bar prints as a rounded percentage, so a Progress of 0.456 shows
                    // as 46%.
                    printer.Line(indent, "progress: " + Math.Round(progress.Progress * 100) + "%");
                    return;
                case WebView web:
                    {
                        // The page is not rendered: only the URL, the length of the HTML, or
                        // "(empty)" is printed.
                        string source = web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? "(html, " + (html.Html?.Length ?? 0) + " characters)" : "(empty)";
                        printer.Item(indent, "web", source, target);
                        return;
                    }
                case ListView list:
                    PrintList(printer, list, indent);
                    return;
                case Image image:
                    // An image with no tap gesture prints nothing at all, though a real renderer
                    // draws it.
                    if (tap)
                    {
                        target.Name = ScreenText.SourceName(image.Source);
                        printer.Item(indent, "image(tap)", target.Name.Length > 0 ? target.Name : "(no picture)", target);
                    }
                    return;
            }
            if (tap)
            {
                string summary = Summary(view);
                target.Name = summary;
                printer.Item(indent, "tap-area", summary.Length > 0 ? summary : view.GetType().Name, target);
                indent++;
            }
            foreach (var child in Children(view))
                PrintView(printer, child, indent, inRow);
        }

        static string Field(string text, string placeholder, bool password)
        {
            if (string.IsNullOrEmpty(text))
                return "(empty" + (string.IsNullOrEmpty(placeholder) ? "" : ", placeholder \"" + placeholder + "\"") + ")";
            return password ? new string('*', text.Length) : "\"" + ScreenText.OneLine(text) + "\"";
        }

        /// <summary>The visible texts inside a view, in reading order.</summary>
        static string Summary(View view)
        {
            var parts = new List<string>();
            Collect(view, parts);
            return string.Join(" | ", parts);
        }

        static void Collect(View view, List<string> parts)
        {
            if (view == null || !view.IsVisible)
                return;
            switch (view)
            {
                case Label label:
                    {
                        string text = ScreenText.OneLine(ScreenText.LabelText(label));
                        if (text.Length > 0)
                            parts.Add(text);
                        return;
                    }
                case Button button:
                    return;
                case Entry entry:
                    if (!string.IsNullOrEmpty(entry.Text))
                        parts.Add(entry.IsPassword ? "****" : entry.Text);
                    return;
                case Switch toggle:
                    parts.Add(toggle.IsToggled ? "(on)" : "(off)");
                    return;
                case ListView _:
                    return;
            }
            foreach (var child in Children(view))
                Collect(child, parts);
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case SwitchCell switchCell:
                    return switchCell.Text + " (" + (switchCell.On ? "on" : "off") + ")";
                case TextCell textCell:
                    return string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : textCell.Text + " | " + textCell.Detail;
                case EntryCell entryCell:
                    return entryCell.Label + ": " + entryCell.Text;
                case ViewCell viewCell:
                    return Summary(viewCell.View);
                default:
                    return cell?.ToString() ?? "";
            }
        }

        void PrintList(Printer printer, ListView list, int indent)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            string head = "list" + (list.IsRefreshing ? " (refreshing)" : "");
            if (list.Header is string headerText)
                head += ": " + headerText;
            printer.Line(indent, head);
            printer.Lists.Add(list);
            if (list.Header is View headerView)
                PrintView(printer, headerView, indent + 1, false);
            int shown = 0;
            int total = 0;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    var headerCell = group.HeaderContent;
                    if (headerCell != null)
                    {
                        EnableCell(headerCell);
                        printer.Line(indent + 1, "-- " + CellText(headerCell) + " --");
                    }
                    for (int i = 0; i < group.Count; i++)
                    {
                        total++;
                        if (shown < MaxRows)
                        {
                            PrintRow(printer, list, g, i, group[i], indent + 1);
                            shown++;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    total++;
                    if (shown < MaxRows)
                    {
                        PrintRow(printer, list, 0, i, items[i], indent + 1);
                        shown++;
                    }
                }
            }
            if (total == 0)
                printer.Line(indent + 1, "(no rows)");
            else if (total > shown)
                printer.Line(indent + 1, "... " + (total - shown) + " more rows");
            if (list.Footer is View footerView)
                PrintView(printer, footerView, indent + 1, false);
        }

        void PrintRow(Printer printer, ListView list, int group, int index, Cell cell, int indent)
        {
            EnableCell(cell);
            if (cell is ViewCell viewCell && viewCell.View != null && !viewCell.View.IsVisible)
                return;
            string text = ScreenText.OneLine(CellText(cell));
            if (cell.HasContextActions && cell.ContextActions.Count > 0)
                text += "  (menu: " + string.Join(", ", cell.ContextActions.Select(m => m.Text)) + ")";
            printer.Item(indent, "row", text.Length > 0 ? text : "(blank)", new Target { Kind = "row", Name = text, Element = cell, List = list, Group = group, Index = index, Cell = cell });
            if (cell is ViewCell withView)
                PrintView(printer, withView.View, indent + 1, true);
        }
    }
}
