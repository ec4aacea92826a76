// Stands in for the phone platform's input: the person's taps, typing, picks, the back button and
// gestures, given as text commands and delivered the way the renderers deliver them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;

namespace PhoneStandIn
{
    /// <summary>A command that cannot be done on this screen (said back to the person, no stack).</summary>
    sealed class CommandError : Exception
    {
        public CommandError(string message) : base(message)
        {
        }
    }

    public sealed partial class PhoneHost
    {
        public const string Help =
@"commands (N = a number on the screen, or the text shown for it):
  tap N              tap a button, row, toolbar item, tab or tappable label/image/area
  type N text        type into an entry, editor or search bar (replaces its text)
  enter N            the keyboard's enter/search key on an entry, editor or search bar
  pick N item        choose a picker item (its text or its number from `items N`)
  items N            list a picker's items
  toggle N           flip a switch or check box
  date N yyyy-mm-dd  set a date picker
  row N              tap a list row;  rowmenu N  open its context actions
  toolbar N          tap a toolbar item
  refresh [N]        pull to refresh the list on screen;  more [N]  scroll it to its end
  answer X           answer the open alert/action sheet (choice or number) or prompt (text)
  cancel             dismiss the open alert, action sheet, prompt or chooser
  back               the phone's back button
  swipe left|right|up|down,  doubletap,  pagetap   gestures on the page
  picture PATH       the picture the camera or photo picker returns next
  photos PATH...     pictures chosen in the photo picker when it is open
  open PATH          open a file with the app (as from another app)
  wait [ms]          let time pass;  screen  print the screen;  help;  quit";

        View focused;

        string Execute(string command)
        {
            string line = command.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return "";
            string verb = FirstWord(ref line).ToLowerInvariant();
            if (verb != "type" && focused != null)
            {
                SetFocus(focused, false);
                focused = null;
            }
            switch (verb)
            {
                case "screen":
                    return "";
                case "help":
                    return Help;
                case "quit":
                case "exit":
                    Quitting = true;
                    return "bye";
                case "wait":
                    // Run lets the time pass on the caller's thread.
                    return "";
                case "tap":
                case "row":
                    if (line.Length == 0)
                        return Hooks.PageGesture(this, "tap");
                    return Tap(Find(Word(ref line)));
                case "toolbar":
                    {
                        var target = Find(Word(ref line));
                        return target.Kind == "toolbar" ? Tap(target) : "that is not a toolbar item";
                    }
                case "type":
                    {
                        var target = Find(Word(ref line));
                        return TypeInto(target, line);
                    }
                case "enter":
                    return Enter(Find(Word(ref line)));
                case "pick":
                    {
                        var target = Find(Word(ref line));
                        return Pick(target, line.Trim());
                    }
                case "items":
                    {
                        var target = Find(Word(ref line));
                        if (!(target.Element is Picker picker))
                            return "that is not a picker";
                        var text = new StringBuilder("items of " + (picker.Title ?? "the picker") + ":");
                        for (int i = 0; i < picker.Items.Count; i++)
                            text.Append(Environment.NewLine + "  (" + (i + 1) + ") " + picker.Items[i] + (i == picker.SelectedIndex ? "  (selected)" : ""));
                        return text.ToString();
                    }
                case "toggle":
                    {
                        var target = Find(Word(ref line));
                        if (target.Element is Switch toggle)
                            toggle.IsToggled = !toggle.IsToggled;
                        else if (target.Element is CheckBox check)
                            check.IsChecked = !check.IsChecked;
                        else if (target.Cell is SwitchCell switchCell)
                            switchCell.On = !switchCell.On;
                        else
                            return "that is not a switch";
                        return "";
                    }
                case "date":
                    {
                        var target = Find(Word(ref line));
                        if (!(target.Element is DatePicker date))
                            return "that is not a date picker";
                        date.Date = DateTime.ParseExact(line.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        return "";
                    }
                case "rowmenu":
                    return RowMenu(Find(Word(ref line)));
                case "refresh":
                    return Refresh(ListFor(line));
                case "more":
                    return More(ListFor(line));
                case "answer":
                    return Answer(line.Trim());
                case "cancel":
                    {
                        if (dialogs.Count == 0)
                            return "nothing to cancel";
                        var dialog = dialogs[0];
                        dialogs.RemoveAt(0);
                        dialog.Cancel?.Invoke();
                        return "";
                    }
                case "back":
                    return Back();
                case "swipe":
                    {
                        string direction = line.Trim().ToLowerInvariant();
                        // A carousel of pages turns its pages by swiping.
                        if (VisiblePageOnMain()?.Parent is CarouselPage carousel && (direction == "left" || direction == "right"))
                        {
                            int index = carousel.Children.IndexOf(carousel.CurrentPage) + (direction == "left" ? 1 : -1);
                            if (index >= 0 && index < carousel.Children.Count)
                                carousel.CurrentPage = carousel.Children[index];
                            return "";
                        }
                        return Hooks.PageGesture(this, "swipe " + direction);
                    }
                case "doubletap":
                    return Hooks.PageGesture(this, "doubletap");
                case "pagetap":
                    return Hooks.PageGesture(this, "tap");
                case "picture":
                    return Hooks.NextPicture(FullPath(Word(ref line)));
                case "photos":
                    return Photos(line);
                case "open":
                    return OpenWithApp(FullPath(Word(ref line)));
                default:
                    return "unknown command \"" + verb + "\" (try help)";
            }
        }

        static string FirstWord(ref string line)
        {
            line = line.TrimStart();
            int space = line.IndexOf(' ');
            string word = space < 0 ? line : line.Substring(0, space);
            line = space < 0 ? "" : line.Substring(space + 1);
            return word;
        }

        /// <summary>The next word; "double quotes" hold spaces. The rest stays in line.</summary>
        static string Word(ref string line)
        {
            line = line.TrimStart();
            if (line.StartsWith("\""))
            {
                int end = line.IndexOf('"', 1);
                if (end > 0)
                {
                    string quoted = line.Substring(1, end - 1);
                    line = line.Substring(end + 1);
                    if (line.StartsWith(" "))
                        line = line.Substring(1);
                    return quoted;
                }
            }
            return FirstWord(ref line);
        }

        static List<string> Words(string line)
        {
            var words = new List<string>();
            while (line.Trim().Length > 0)
                words.Add(Word(ref line));
            return words;
        }

        static string FullPath(string path)
        {
            if (path.StartsWith("~/"))
                path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), path.Substring(2));
            return System.IO.Path.GetFullPath(path);
        }

        /// <summary>A thing of the last printed screen, by its number or the text shown for it.</summary>
        Target Find(string key)
        {
            if (targets.Count == 0)
                BuildScreen();
            if (int.TryParse(key, out int number))
            {
                if (number < 1 || number > targets.Count)
                    throw new CommandError("no item " + number + " on the screen");
                return targets[number - 1];
            }
            // Things one can use come before plain labels that read the same.
            var usable = targets.Where(t => t.Kind != "label").Concat(targets.Where(t => t.Kind == "label")).ToList();
            var found = usable.FirstOrDefault(t => string.Equals(t.Name?.Trim(), key, StringComparison.OrdinalIgnoreCase))
                ?? usable.FirstOrDefault(t => t.Name != null && t.Name.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
            if (found == null)
                throw new CommandError("nothing called \"" + key + "\" on the screen");
            return found;
        }

        string Tap(Target target)
        {
            switch (target.Kind)
            {
                case "row":
                    target.List.NotifyRowTapped(target.Group, target.Index, target.Cell);
                    return "";
                case "toolbar":
                    {
                        var tool = (ToolbarItem)target.Element;
                        if (!tool.IsEnabled)
                            return "that toolbar item is disabled";
                        ((IMenuItemController)tool).Activate();
                        return "";
                    }
                case "tab":
                    {
                        var page = (Page)target.Element;
                        if (page.Parent is CarouselPage carousel)
                            carousel.CurrentPage = (ContentPage)page;
                        else
                            ((TabbedPage)page.Parent).CurrentPage = page;
                        return "";
                    }
            }
            switch (target.Element)
            {
                case Button button:
                    if (!button.IsEnabled)
                        return "that button is disabled";
                    ((IButtonController)button).SendPressed();
                    ((IButtonController)button).SendReleased();
                    ((IButtonController)button).SendClicked();
                    return "";
                case ImageButton imageButton:
                    if (!imageButton.IsEnabled)
                        return "that button is disabled";
                    ((IButtonController)imageButton).SendPressed();
                    ((IButtonController)imageButton).SendReleased();
                    ((IButtonController)imageButton).SendClicked();
                    return "";
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return "";
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return "";
                case Entry _:
                case Editor _:
                case SearchBar _:
                    // A disabled entry, editor or search bar is still given the focus here,
                    // whereas a tap on a phone does not focus a disabled field.
                    SetFocus((View)target.Element, true);
                    focused = (View)target.Element;
                    return "";
                case Picker picker:
                    return "pick with: pick N item   (items N lists them)";
            }
            // A tap goes to the innermost view under the finger that recognizes taps.
            for (Element element = target.Element; element != null; element = element.Parent)
            {
                if (element is View view && ScreenText.HasTap(view))
                {
                    if (!view.IsEnabled)
                        return "that is disabled";
                    foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        recognizer.SendTapped(view);
                    return "";
                }
                if (element is Cell cell)
                {
                    var row = targets.FirstOrDefault(t => t.Kind == "row" && t.Cell == cell);
                    return row != null ? Tap(row) : "nothing to tap there";
                }
                if (element is Page)
                    break;
            }
            return "nothing to tap there";
        }

        void SetFocus(View view, bool focus)
        {
            if (view.IsFocused != focus)
                ((IElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focus);
        }

        string TypeInto(Target target, string text)
        {
            if (!(target.Element is InputView || target.Element is SearchBar))
                return "that is not a text field";
            var view = (View)target.Element;
            if (!view.IsEnabled || (view is InputView input && input.IsReadOnly))
                return "that field is read-only";
            if (focused != view)
            {
                if (focused != null)
                    SetFocus(focused, false);
                SetFocus(view, true);
                focused = view;
            }
            if (view is InputView inputView && inputView.MaxLength >= 0 && text.Length > inputView.MaxLength)
                text = text.Substring(0, inputView.MaxLength);
            switch (view)
            {
                case Entry entry:
                    // Setting Text replaces the whole text at once, so TextChanged fires once with
                    // the final text, whereas typing on a phone keyboard changes the text a
                    // character at a time and raises TextChanged for each keystroke.
                    entry.Text = text;
                    break;
                case Editor editor:
                    editor.Text = text;
                    break;
                case SearchBar search:
                    search.Text = text;
                    break;
            }
            return "";
        }

        string Enter(Target target)
        {
            switch (target.Element)
            {
                case SearchBar search:
                    ((ISearchBarController)search).OnSearchButtonPressed();
                    return "";
                case Entry entry:
                    ((IEntryController)entry).SendCompleted();
                    return "";
                case Editor editor:
                    ((IEditorController)editor).SendCompleted();
                    return "";
            }
            return "that is not a text field";
        }

        string Pick(Target target, string choice)
        {
            if (!(target.Element is Picker picker))
                return "that is not a picker";
            if (!picker.IsEnabled)
                return "that picker is disabled";
            int index = picker.Items.ToList().FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(choice, out int number) && number >= 1 && number <= picker.Items.Count)
                index = number - 1;
            if (index < 0)
                return "no item \"" + choice + "\" in that picker (items N lists them)";
            picker.SelectedIndex = index;
            return "";
        }

        string RowMenu(Target target)
        {
            if (target.Kind != "row")
                return "that is not a list row";
            var actions = target.Cell.HasContextActions ? target.Cell.ContextActions.ToList() : new List<MenuItem>();
            if (actions.Count == 0)
                return "that row has no context actions";
            var dialog = new Dialog { Kind = "row menu", Title = target.Name };
            dialog.Choices.AddRange(actions.Select(a => a.Text));
            dialog.Choose = i => ((IMenuItemController)actions[i]).Activate();
            dialogs.Insert(0, dialog);
            return "";
        }

        ListView ListFor(string key)
        {
            key = key.Trim();
            if (key.Length > 0)
            {
                var target = Find(key);
                for (Element element = target.Element; element != null; element = element.Parent)
                    if (element is ListView list)
                        return list;
                throw new CommandError("that is not in a list");
            }
            var first = targets.FirstOrDefault(t => t.List != null)?.List ?? lists.FirstOrDefault();
            if (first == null)
                throw new CommandError("no list on the screen");
            return first;
        }

        string Refresh(ListView list)
        {
            if (!list.IsPullToRefreshEnabled)
                return "that list does not refresh by pulling";
            // The folder and document lists have a renderer of their own, which tells the page by
            // a message when the page gave the list no refresh command.
            if (list.RefreshCommand == null && OwnRenderer(list))
            {
                list.IsRefreshing = true;
                MessagingCenter.Send<string>("", "PullToRefreshRequested");
                return "";
            }
            list.BeginRefresh();
            return "";
        }

        string More(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            Cell last = null;
            if (list.IsGroupingEnabled)
            {
                if (items.Count > 0)
                {
                    var group = items.GetGroup(items.Count - 1);
                    if (group.Count > 0)
                        last = group[group.Count - 1];
                }
            }
            else if (items.Count > 0)
                last = items[items.Count - 1];
            // Only the last cell is reported as appearing, whereas scrolling a list on a phone
            // raises ItemAppearing for each cell that comes into view on the way to its end.
            if (last != null)
                list.SendCellAppearing(last);
            if (OwnRenderer(list))
                MessagingCenter.Send<string>("", "LoadMoreRowsRequested");
            return "";
        }

        static bool OwnRenderer(ListView list) => list.GetType().Name == "FolderListView" || list.GetType().Name == "DocumentListView";

        string Answer(string text)
        {
            if (dialogs.Count == 0)
                return "nothing to answer";
            var dialog = dialogs[0];
            if (dialog.TakesText)
            {
                dialogs.RemoveAt(0);
                dialog.Text(text);
                return "";
            }
            int index = dialog.Choices.FindIndex(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(text, out int number) && number >= 1 && number <= dialog.Choices.Count)
                index = number - 1;
            if (index < 0)
                return "no choice \"" + text + "\"";
            dialogs.RemoveAt(0);
            dialog.Choose(index);
            return "";
        }

        string Back()
        {
            if (dialogs.Count > 0)
            {
                var dialog = dialogs[0];
                dialogs.RemoveAt(0);
                dialog.Cancel?.Invoke();
                return "";
            }
            var top = TopRoot;
            if (top == null)
                return "";
            if (top.SendBackButtonPressed())
                return "";
            return "(back on the first page: the phone would leave the app; ignored)";
        }
    }
}
