// Plain stand-in of the Android host: what the platform does for the pages of the loaded
// application. It enables every element, creates the renderers registered for them, creates
// Shell's current page, sends Appearing/Disappearing, prints each page shown and answers dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class PlatformPresenter
    {
        static PlatformPresenter s_current;

        readonly Application _application;
        readonly global::Android.Content.Context _context;
        readonly ConditionalWeakTable<Element, object> _attached = new ConditionalWeakTable<Element, object>();
        List<Page> _shown = new List<Page>();

        PlatformPresenter(Application application, global::Android.Content.Context context)
        {
            _application = application;
            _context = context;
        }

        internal static void Present(Application application, global::Android.Content.Context context)
        {
            s_current?.Detach();
            var presenter = new PlatformPresenter(application, context);
            s_current = presenter;
            presenter.Attach();
        }

        void Attach()
        {
            _application.DescendantAdded += OnDescendantAdded;
            _application.PropertyChanged += OnApplicationPropertyChanged;
            _application.ModalPushed += OnModalPushed;
            _application.ModalPopped += OnModalPopped;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, OnPrompt);
            ShowMainPage();
        }

        void Detach()
        {
            _application.DescendantAdded -= OnDescendantAdded;
            _application.PropertyChanged -= OnApplicationPropertyChanged;
            _application.ModalPushed -= OnModalPushed;
            _application.ModalPopped -= OnModalPopped;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }

        void OnDescendantAdded(object sender, ElementEventArgs e) => AttachElement(e.Element);

        void OnApplicationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                ShowMainPage();
        }

        void OnModalPushed(object sender, ModalPushedEventArgs e)
        {
            AttachTree(e.Modal);
            UpdateScreen();
        }

        void OnModalPopped(object sender, ModalPoppedEventArgs e) => UpdateScreen();

        void ShowMainPage()
        {
            var page = _application.MainPage;
            if (page == null)
                return;
            _application.NavigationProxy.Inner = new ModalNavigation();
            AttachTree(_application);
            UpdateScreen();
        }

        void AttachTree(Element root)
        {
            AttachElement(root);
            foreach (var element in root.Descendants().ToList())
                AttachElement(element);
        }

        void AttachElement(Element element)
        {
            if (_attached.TryGetValue(element, out _))
                return;
            _attached.Add(element, null);

            if (element is VisualElement visual)
            {
                if (!visual.IsPlatformEnabled)
                    visual.IsPlatformEnabled = true;
                CreateRenderer(visual);
            }

            switch (element)
            {
                case NavigationPage navigation:
                    navigation.Pushed += (s, e) => UpdateScreen();
                    navigation.Popped += (s, e) => UpdateScreen();
                    navigation.PoppedToRoot += (s, e) => UpdateScreen();
                    break;
                case Shell shell:
                    shell.Navigated += (s, e) =>
                    {
                        CreateShellPage(shell);
                        UpdateScreen();
                    };
                    shell.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(Shell.CurrentItem))
                            CreateShellPage(shell);
                    };
                    CreateShellPage(shell);
                    break;
                case ShellItem _:
                case ShellSection _:
                    element.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(ShellItem.CurrentItem) && FindShell(element) is Shell owner)
                            CreateShellPage(owner);
                    };
                    break;
                case MultiPage<Page> multi:
                    multi.CurrentPageChanged += (s, e) => UpdateScreen();
                    break;
            }
        }

        // Each native view that has a renderer registered gets one, as it would on a device.
        void CreateRenderer(VisualElement element)
        {
            var rendererType = Registrar.Registered.GetHandlerType(element.GetType());
            if (rendererType == null || !typeof(IVisualElementRenderer).IsAssignableFrom(rendererType))
                return;
            // Only renderers registered for an element's type are built here, each through its
            // context constructor; on a device every element gets a renderer, built in or
            // registered.
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, _context);
            renderer.SetElement(element);
            Renderers.Add(element, renderer);
        }

        internal static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers =
            new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        static Shell FindShell(Element element)
        {
            while (element != null && !(element is Shell))
                element = element.Parent;
            return element as Shell;
        }

        // Shell leaves creating the current content's page to the platform.
        static void CreateShellPage(Shell shell)
        {
            var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null)
                ((IShellContentController)content).GetOrCreateContent();
        }

        // The pages on screen, from the top-level page down to the innermost current page.
        List<Page> PagesOnScreen()
        {
            var pages = new List<Page>();
            var modals = _application.NavigationProxy?.ModalStack;
            var page = modals != null && modals.Count > 0 ? modals[modals.Count - 1] : _application.MainPage;
            while (page != null && !pages.Contains(page))
            {
                pages.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }
            return pages;
        }

        void UpdateScreen()
        {
            var now = PagesOnScreen();
            var before = _shown;
            _shown = now;

            var top = now.Count > 0 ? now[now.Count - 1] : null;
            var topBefore = before.Count > 0 ? before[before.Count - 1] : null;
            if (top != null && top != topBefore)
                Screen.Print($"PAGE {top.GetType().Name} {top.Title}".TrimEnd());

            for (var i = before.Count - 1; i >= 0; i--)
            {
                if (!now.Contains(before[i]))
                    before[i].SendDisappearing();
            }
            foreach (var page in now)
            {
                if (!before.Contains(page))
                    page.SendAppearing();
            }
        }

        /// <summary>
        /// Answered at once from the queued answers instead of waiting for a tap; with no accept
        /// button or no queued answer the cancel text is printed and the result is false, and a
        /// queued answer gives true only when it matches the accept text exactly.
        /// </summary>
        void OnAlert(Page sender, AlertArguments args)
        {
            string answer;
            bool result = false;
            if (args.Accept != null && Screen.TryTakeAnswer(out var given))
            {
                answer = given;
                result = given == args.Accept;
            }
            else
            {
                answer = args.Cancel;
            }
            Screen.Print($"ALERT {args.Title} | {args.Message} -> {answer}");
            args.SetResult(result);
        }

        /// <summary>
        /// Any queued text is returned as the choice, even one that is none of the listed options,
        /// whereas on a device only a shown button can be chosen; with nothing queued the cancel
        /// text is returned.
        /// </summary>
        void OnActionSheet(Page sender, ActionSheetArguments args)
        {
            var options = new List<string>();
            if (args.Destruction != null)
                options.Add(args.Destruction);
            options.AddRange(args.Buttons ?? Enumerable.Empty<string>());
            if (args.Cancel != null)
                options.Add(args.Cancel);
            var answer = Screen.TryTakeAnswer(out var given) ? given : args.Cancel;
            Screen.Print($"ACTIONSHEET {args.Title} [{string.Join(", ", options)}] -> {answer}");
            args.SetResult(answer);
        }

        /// <summary>
        /// With nothing queued the prompt gives null, as cancelling does on a device; a queued text
        /// is returned as typed, with no keyboard or maximum length applied.
        /// </summary>
        void OnPrompt(Page sender, PromptArguments args)
        {
            var answer = Screen.TryTakeAnswer(out var given) ? given : null;
            Screen.Print($"PROMPT {args.Title} | {args.Message} -> {answer ?? args.Cancel}");
            args.SetResult(answer);
        }
    }
}
