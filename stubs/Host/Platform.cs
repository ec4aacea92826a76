// Stands in for the phone platform: what the renderers and the platform's navigation do for a
// Xamarin.Forms app. It marks every element in the app's tree IsPlatformEnabled (pending dialogs
// wait for it), raises Appearing/Disappearing when the page on screen changes, finishes
// ScrollToAsync, grants focus requests, lays the pages out on the screen, and shows the
// alerts, action sheets and prompts Forms sends as MessagingCenter messages until they are
// answered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    /// <summary>An alert, action sheet, prompt, or one of the host's own choosers, waiting for an answer.</summary>
    sealed class Dialog
    {
        public string Kind;
        public string Title;
        public string Message;
        public List<string> Choices = new List<string>();
        public bool TakesText;
        public string Hint;
        public Action<int> Choose;
        public Action<string> Text;
        public Action Cancel;
    }

    public sealed partial class PhoneHost
    {
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly ConditionalWeakTable<VisualElement, object> hooked = new ConditionalWeakTable<VisualElement, object>();
        List<Page> appeared = new List<Page>();

        IEnumerable<Page> Roots()
        {
            var main = app?.MainPage;
            if (main == null)
                yield break;
            yield return main;
            foreach (var modal in app.NavigationProxy.ModalStack)
                yield return modal;
        }

        /// <summary>The page filling the screen: the top modal page, else the main page.</summary>
        Page TopRoot => Roots().LastOrDefault();

        static bool FlyoutShown(FlyoutPage flyout, bool tablet)
        {
            if (flyout.IsPresented)
                return true;
            switch (flyout.FlyoutLayoutBehavior)
            {
                case FlyoutLayoutBehavior.Split:
                    return true;
                case FlyoutLayoutBehavior.Popover:
                    return false;
                default:
                    return tablet;
            }
        }

        /// <summary>The pages the platform has on screen, containers before what they contain.</summary>
        static void Rendered(Page page, List<Page> into)
        {
            if (page == null || into.Contains(page))
                return;
            into.Add(page);
            if (page is FlyoutPage flyout)
            {
                Rendered(flyout.Flyout, into);
                Rendered(flyout.Detail, into);
            }
            else if (page is IPageContainer<Page> container)
                Rendered(container.CurrentPage, into);
            else if (page is CarouselPage carousel)
                Rendered(carousel.CurrentPage, into);
        }

        /// <summary>Runs after every work item of the main loop.</summary>
        void AfterWork()
        {
            if (app == null)
                return;
            for (int pass = 0; pass < 10; pass++)
            {
                foreach (var root in Roots().ToList())
                {
                    Enable(root);
                    foreach (var element in ((IElementController)root).Descendants().ToList())
                        Enable(element);
                }
                LayOut();

                var now = new List<Page>();
                var top = TopRoot;
                if (top != null)
                    Rendered(top, now);
                var gone = appeared.Where(p => !now.Contains(p)).Reverse().ToList();
                var added = now.Where(p => !appeared.Contains(p)).ToList();
                if (gone.Count == 0 && added.Count == 0)
                    return;
                appeared = now;
                foreach (var page in gone)
                    page.SendDisappearing();
                foreach (var page in added)
                    page.SendAppearing();
            }
        }

        void LayOut()
        {
            var screen = new Rectangle(0, 0, Device.Info.ScaledScreenSize.Width, Device.Info.ScaledScreenSize.Height);
            foreach (var root in Roots())
            {
                foreach (var flyout in new[] { root }.Concat(((IElementController)root).Descendants()).OfType<FlyoutPage>())
                {
                    var controller = (IFlyoutPageController)flyout;
                    var flyoutBounds = new Rectangle(0, 0, Math.Min(320, screen.Width * 0.8), screen.Height);
                    var detailBounds = FlyoutShown(flyout, tablet) && tablet ? new Rectangle(flyoutBounds.Width, 0, screen.Width - flyoutBounds.Width, screen.Height) : screen;
                    if (controller.FlyoutBounds != flyoutBounds)
                        controller.FlyoutBounds = flyoutBounds;
                    if (controller.DetailBounds != detailBounds)
                        controller.DetailBounds = detailBounds;
                }
                if (root.Bounds != screen)
                    root.Layout(screen);
            }
        }

        void Enable(Element element)
        {
            if (!(element is VisualElement visual))
                return;
            if (!visual.IsPlatformEnabled)
                visual.IsPlatformEnabled = true;
            if (hooked.TryGetValue(visual, out _))
                return;
            hooked.Add(visual, null);
            visual.FocusChangeRequested += (sender, args) =>
            {
                args.Result = true;
                ((IElementController)visual).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, args.Focus);
                // A focused date picker opens the platform's date dialog, even when the picker itself is hidden.
                if (args.Focus && visual is DatePicker date)
                    dialogs.Add(new Dialog { Kind = "date picker", Title = "pick a date", TakesText = true, Hint = "answer with: answer yyyy-mm-dd | cancel",
                        Text = text => { date.Date = DateTime.ParseExact(text.Trim(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture); SetFocus(date, false); },
                        Cancel = () => SetFocus(date, false) });
            };
            if (visual is ScrollView scroll)
            {
                ((IScrollViewController)scroll).ScrollToRequested += (sender, args) =>
                {
                    // ScrollToAsync finishes on the next work item at the requested spot, with no
                    // animation even when one is asked for, whereas the platform's scroll view can
                    // animate there first.
                    loop.Enqueue(() =>
                    {
                        var controller = (IScrollViewController)scroll;
                        if (args.Mode == ScrollToMode.Element && args.Element is VisualElement target)
                        {
                            var point = controller.GetScrollPositionForElement(target, args.Position);
                            controller.SetScrolledPosition(point.X, point.Y);
                        }
                        else
                            controller.SetScrolledPosition(args.ScrollX, args.ScrollY);
                        controller.SendScrollFinished();
                    });
                };
            }
        }

        /// <summary>Marks a cell's view (and everything in it) as rendered, as a list renderer would.</summary>
        void EnableCell(Cell cell)
        {
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                Enable(viewCell.View);
                foreach (var element in ((IElementController)viewCell.View).Descendants().ToList())
                    Enable(element);
            }
        }

        void SubscribeDialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => loop.Enqueue(() =>
            {
                var dialog = new Dialog { Kind = "alert", Title = args.Title, Message = args.Message };
                if (args.Accept != null)
                    dialog.Choices.Add(args.Accept);
                dialog.Choices.Add(args.Cancel);
                dialog.Choose = i => args.SetResult(args.Accept != null && i == 0);
                dialog.Cancel = () => args.SetResult(false);
                dialogs.Add(dialog);
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => loop.Enqueue(() =>
            {
                var dialog = new Dialog { Kind = "action sheet", Title = args.Title };
                if (args.Destruction != null)
                    dialog.Choices.Add(args.Destruction);
                if (args.Buttons != null)
                    dialog.Choices.AddRange(args.Buttons.Where(b => b != null));
                if (args.Cancel != null)
                    dialog.Choices.Add(args.Cancel);
                dialog.Choose = i => args.SetResult(dialog.Choices[i]);
                dialog.Cancel = () => args.SetResult(args.Cancel);
                dialogs.Add(dialog);
            }));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => loop.Enqueue(() =>
            {
                string message = args.Message;
                if (!string.IsNullOrEmpty(args.InitialValue))
                    message += Environment.NewLine + "(text now: \"" + args.InitialValue + "\")";
                if (!string.IsNullOrEmpty(args.Placeholder))
                    message += Environment.NewLine + "(placeholder: " + args.Placeholder + ")";
                var dialog = new Dialog { Kind = "prompt", Title = args.Title, Message = message, TakesText = true };
                dialog.Choices.Add(args.Accept);
                dialog.Choices.Add(args.Cancel);
                dialog.Text = text =>
                {
                    if (args.MaxLength >= 0 && text.Length > args.MaxLength)
                        text = text.Substring(0, args.MaxLength);
                    args.SetResult(text);
                };
                dialog.Choose = i => args.SetResult(i == 0 ? args.InitialValue ?? "" : null);
                dialog.Cancel = () => args.SetResult(null);
                dialogs.Add(dialog);
            }));
        }
    }

    /// <summary>The platform's modal stack for one main page (Android starts a fresh one when the main page changes).</summary>
    sealed class PlatformModals : INavigation
    {
        readonly List<Page> modals = new List<Page>();

        public IReadOnlyList<Page> ModalStack => modals;
        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);
        /// <summary>
        /// The modal page joins the stack at once, and the task is already complete because
        /// animated is ignored, whereas the platform can animate the page in before its task ends.
        /// </summary>
        public Task PushModalAsync(Page modal, bool animated)
        {
            modals.Add(modal);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);
        /// <summary>
        /// The top page leaves at once with no animation, whatever animated says. On an empty
        /// stack, modals[Count - 1] throws ArgumentOutOfRangeException.
        /// </summary>
        public Task<Page> PopModalAsync(bool animated)
        {
            var modal = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            return Task.FromResult(modal);
        }

        public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("use a NavigationPage");
        public Task<Page> PopAsync() => throw new InvalidOperationException("use a NavigationPage");
        public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException("use a NavigationPage");
        public Task PopToRootAsync() => throw new InvalidOperationException("use a NavigationPage");
        public Task PopToRootAsync(bool animated) => throw new InvalidOperationException("use a NavigationPage");
        public Task PushAsync(Page page) => throw new InvalidOperationException("use a NavigationPage");
        public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException("use a NavigationPage");
        public void RemovePage(Page page) => throw new InvalidOperationException("use a NavigationPage");
    }
}
