// Plain stand-in of the Android host: the touch screen. Views are found by the text the screen
// shows (a label, a button's text, a placeholder, a picker's item, an image's file name) and
// tapped or typed into; a list's items are made from its item template, as a device shows them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms.Platform.Android
{
    public static class Touch
    {
        static readonly ConditionalWeakTable<object, Dictionary<object, View>> s_items =
            new ConditionalWeakTable<object, Dictionary<object, View>>();

        /// <summary>The innermost page on the screen.</summary>
        public static Page CurrentPage
        {
            get
            {
                var app = Application.Current;
                var modals = app?.NavigationProxy?.ModalStack;
                var page = modals != null && modals.Count > 0 ? modals[modals.Count - 1] : app?.MainPage;
                while (page is IPageContainer<Page> container && container.CurrentPage != null && container.CurrentPage != page)
                    page = container.CurrentPage;
                return page;
            }
        }

        /// <summary>The visible views of the current page, list items included, in layout order.</summary>
        public static List<Element> Visible()
        {
            var found = new List<Element>();
            var page = CurrentPage;
            if (page != null)
                Collect(page, found);
            return found;
        }

        /// <summary>Taps the n-th visible view that shows the text; a label is tapped through the button laid over it.</summary>
        public static void Tap(string text, int index = 0)
        {
            var target = Visible().Where(e => Shows(e, text)).Skip(index).FirstOrDefault();
            if (target == null && index == 0 && TapMenu(text))
                return;
            if (target == null)
                throw new InvalidOperationException("Nothing on the screen shows \"" + text + "\"");
            TapElement(target);
        }

        /// <summary>Types into the visible entry or editor whose placeholder is given.</summary>
        public static void Type(string placeholder, string text)
        {
            var field = Visible().OfType<InputView>().FirstOrDefault(v =>
                (v as Entry)?.Placeholder == placeholder || (v as Editor)?.Placeholder == placeholder);
            if (field == null)
                throw new InvalidOperationException("No field \"" + placeholder + "\" on the screen");
            field.Text = text;
        }

        /// <summary>Chooses an item in the first visible picker that lists it.</summary>
        public static void Choose(string item)
        {
            var picker = Visible().OfType<Picker>().FirstOrDefault(p => p.Items.Contains(item));
            if (picker == null)
                throw new InvalidOperationException("No picker lists \"" + item + "\"");
            picker.SelectedIndex = picker.Items.IndexOf(item);
        }

        /// <summary>Sets the first visible date picker.</summary>
        public static void ChooseDate(DateTime date)
        {
            Visible().OfType<DatePicker>().First().Date = date;
        }

        /// <summary>Pulls the first visible list down to refresh it.</summary>
        public static void PullToRefresh()
        {
            Visible().OfType<RefreshView>().First().IsRefreshing = true;
        }

        /// <summary>Scrolls the first visible list to its end.</summary>
        public static void ScrollToEnd()
        {
            Visible().OfType<ItemsView>().First().SendRemainingItemsThresholdReached();
        }

        /// <summary>The hardware back button.</summary>
        public static void Back()
        {
            var app = Application.Current;
            var modals = app.NavigationProxy.ModalStack;
            var top = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            if (!top.SendBackButtonPressed() && modals.Count > 0)
                app.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>Prints what the current page shows, one line a view.</summary>
        public static void Show()
        {
            Screen.Print("SHOW " + CurrentPage?.GetType().Name);
            foreach (var element in Visible())
            {
                var text = TextOf(element);
                if (!string.IsNullOrWhiteSpace(text))
                    Screen.Print("  " + element.GetType().Name + ": " + text);
            }
        }

        static void Collect(Element element, List<Element> found)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            found.Add(element);
            if (element is ItemsView || element is ListView)
            {
                foreach (var item in ItemViews(element))
                    Collect(item, found);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Collect(child, found);
        }

        // The items of a list, each made once from the item template with the item as its context.
        static IEnumerable<View> ItemViews(Element list)
        {
            var source = (list as ItemsView)?.ItemsSource ?? (list as ListView)?.ItemsSource;
            var template = (list as ItemsView)?.ItemTemplate ?? (list as ListView)?.ItemTemplate;
            if (source == null || template == null)
                yield break;
            var made = s_items.GetOrCreateValue(list);
            foreach (var item in source.Cast<object>().ToList())
            {
                if (!made.TryGetValue(item, out var view))
                {
                    var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : template;
                    var content = chosen.CreateContent();
                    view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = (content as TextCell)?.Text };
                    view.BindingContext = item;
                    view.Parent = list;
                    made[item] = view;
                }
                yield return view;
            }
        }

        static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text ?? label.FormattedText?.ToString();
                case Button button: return button.Text;
                case Entry entry: return string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                case Editor editor: return string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text;
                case Picker picker: return picker.SelectedItem != null ? picker.Items[picker.SelectedIndex] : picker.Title;
                case ImageButton image: return (image.Source as FileImageSource)?.File;
                case Image image: return (image.Source as FileImageSource)?.File;
                default: return null;
            }
        }

        static bool Shows(Element element, string text) => TextOf(element) == text;

        static void TapElement(Element target)
        {
            switch (target)
            {
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return;
                case ImageButton image:
                    ((IButtonController)image).SendClicked();
                    return;
            }
            // A label or image is tapped through a button laid over it, or its tap gesture.
            for (var element = target; element != null; element = element.Parent)
            {
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(view);
                    return;
                }
                if (element.Parent is Layout layout && element is View child)
                {
                    var over = layout.Children.OfType<Button>().LastOrDefault(b => b.IsVisible && !b.InputTransparent && string.IsNullOrEmpty(b.Text)
                        && Grid.GetRow(b) == Grid.GetRow(child) && Grid.GetColumn(b) <= Grid.GetColumn(child)
                        && Grid.GetColumn(child) < Grid.GetColumn(b) + Grid.GetColumnSpan(b));
                    if (over != null)
                    {
                        ((IButtonController)over).SendClicked();
                        return;
                    }
                    // A row's check box is ticked through its label.
                    var box = layout.Children.OfType<CheckBox>().FirstOrDefault(c => c.IsVisible);
                    if (box != null)
                    {
                        box.IsChecked = !box.IsChecked;
                        return;
                    }
                }
            }
            throw new InvalidOperationException("\"" + TextOf(target) + "\" can't be tapped");
        }

        // The flyout of a shell and the toolbar of the current page.
        static bool TapMenu(string text)
        {
            var toolbar = CurrentPage?.ToolbarItems.FirstOrDefault(t => t.Text == text);
            if (toolbar != null)
            {
                ((IMenuItemController)toolbar).Activate();
                return true;
            }
            if (!(Application.Current.MainPage is Shell shell))
                return false;
            foreach (var item in shell.Items)
            {
                if (item.GetType().GetProperty("MenuItem")?.GetValue(item) is MenuItem menu && menu.Text == text)
                {
                    ((IMenuItemController)menu).Activate();
                    return true;
                }
                if (item.Title == text && item.IsEnabled)
                {
                    shell.CurrentItem = item;
                    return true;
                }
            }
            return false;
        }
    }
}
