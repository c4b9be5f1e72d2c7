using WelriVia.CustomViews;
using WelriVia.LanguageResources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WelriVia.Views {

    public partial class HomeFeedPage : ContentPage {

        private void InitializeComponent() {
            var absoluteLayout = new AbsoluteLayout();
            var stackLayout = new StackLayout();
            var selectSettingLabel = new Label();
            var branchSelector = new BorderPicker();
            var noObservationsLabel = new Label();
            var loadingLabel = new Label();
            var refreshView = new RefreshView();
            var listView = new CollectionView();
            var progressView = new ContentView();
            var progressGrid = new Grid();
            var activityIndicator = new ActivityIndicator();
            var progressMessageLabel = new Label();
            var progress = new ProgressBar();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("HomeFeed", this);
            if (StyleId == null) StyleId = "HomeFeed";
            nameScope.RegisterName("progressBar", progressView);
            if (progressView.StyleId == null) progressView.StyleId = "progressBar";
            HomeFeed = this;
            progressBar = progressView;

            Shell.SetTitleColor(this, Color.White);
            Title = AppResources.MenuPortfolio;
            Style = LookupStyle("ContentBackground");

            AbsoluteLayout.SetLayoutBounds(stackLayout, new Rectangle(1d, 1d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(stackLayout, AbsoluteLayoutFlags.All);
            stackLayout.Margin = new Thickness(5d, 10d, 5d, 10d);

            selectSettingLabel.Style = LookupStyle("LabelBoldThemed");
            selectSettingLabel.Text = AppResources.SelectSetting;
            selectSettingLabel.VerticalOptions = LayoutOptions.Center;
            selectSettingLabel.Margin = new Thickness(5d, 10d, 0d, 0d);
            selectSettingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SettingSelectorVisible"));
            stackLayout.Children.Add(selectSettingLabel);

            branchSelector.Style = LookupStyle("PickerThemed");
            branchSelector.SetBinding(Picker.ItemsSourceProperty, new Binding("Branches"));
            branchSelector.ItemDisplayBinding = new Binding("BranchFriendlyName");
            branchSelector.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedBranchIndex"));
            branchSelector.Margin = new Thickness(5d, 0d, 5d, 0d);
            branchSelector.SetBinding(VisualElement.IsVisibleProperty, new Binding("SettingSelectorVisible"));
            branchSelector.HeightRequest = 50d;
            stackLayout.Children.Add(branchSelector);

            noObservationsLabel.Style = LookupStyle("LabelThemed");
            noObservationsLabel.Text = AppResources.NoObservationsFound;
            noObservationsLabel.FontSize = 12d;
            noObservationsLabel.HorizontalOptions = LayoutOptions.Center;
            noObservationsLabel.VerticalOptions = LayoutOptions.Center;
            noObservationsLabel.Margin = new Thickness(10d, 10d, 0d, 0d);
            noObservationsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NoObservations"));
            stackLayout.Children.Add(noObservationsLabel);

            loadingLabel.Style = LookupStyle("LabelThemed");
            loadingLabel.Text = "Loading... Please wait";
            loadingLabel.FontSize = 12d;
            loadingLabel.HorizontalOptions = LayoutOptions.Center;
            loadingLabel.VerticalOptions = LayoutOptions.Center;
            loadingLabel.Margin = new Thickness(10d, 10d, 0d, 0d);
            loadingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Refreshing"));
            stackLayout.Children.Add(loadingLabel);

            refreshView.RefreshColor = Color.FromRgb(56, 130, 204);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("Refreshing"));
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshListCommand"));
            AbsoluteLayout.SetLayoutBounds(refreshView, new Rectangle(1d, 1d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(refreshView, AbsoluteLayoutFlags.All);

            listView.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, new Binding("LoadMoreObservations"));
            listView.SetBinding(ItemsView.RemainingItemsThresholdProperty, new Binding("ItemThreshold"));
            listView.SelectionMode = SelectionMode.None;
            listView.Style = LookupStyle("ListThemed");
            listView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("DisplayObservations"));

            var templateLoader = new ObservationTemplateLoader();
            var itemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] {
                itemTemplate,
                listView,
                refreshView,
                stackLayout,
                absoluteLayout,
                this
            };
            templateLoader.root = this;
            listView.ItemTemplate = itemTemplate;

            refreshView.Content = listView;
            stackLayout.Children.Add(refreshView);
            absoluteLayout.Children.Add(stackLayout);

            AbsoluteLayout.SetLayoutBounds(progressView, new Rectangle(0.5, 0.5, 0.75, 0.2));
            AbsoluteLayout.SetLayoutFlags(progressView, AbsoluteLayoutFlags.All);
            progressView.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoingWorkMedia"));

            progressGrid.BackgroundColor = Color.FromRgb(56, 130, 204);
            progressGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5d) });
            progressGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50d) });
            progressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            progressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            progressGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5d) });
            progressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5d) });
            progressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            progressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5d) });

            activityIndicator.IsRunning = true;
            activityIndicator.WidthRequest = 50d;
            activityIndicator.Color = Color.White;
            Grid.SetRow(activityIndicator, 1);
            Grid.SetColumn(activityIndicator, 1);
            activityIndicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
            progressGrid.Children.Add(activityIndicator);

            progressMessageLabel.FontSize = 11d;
            Grid.SetRow(progressMessageLabel, 2);
            Grid.SetColumn(progressMessageLabel, 1);
            progressMessageLabel.HorizontalOptions = LayoutOptions.Center;
            progressMessageLabel.SetBinding(Label.TextProperty, new Binding("MediaDownloadMessage"));
            progressMessageLabel.TextColor = Color.White;
            progressGrid.Children.Add(progressMessageLabel);

            Grid.SetRow(progress, 3);
            Grid.SetColumn(progress, 1);
            progress.WidthRequest = 200d;
            progress.HorizontalOptions = LayoutOptions.FillAndExpand;
            progress.SetBinding(ProgressBar.ProgressProperty, new Binding("ProgressbarProg"));
            progress.ProgressColor = Color.White;
            progressGrid.Children.Add(progress);

            progressView.Content = progressGrid;
            absoluteLayout.Children.Add(progressView);
            Content = absoluteLayout;
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page-level style overrides
        /// an app-wide one with the same key; missing keys yield null.
        /// </summary>
        private Style LookupStyle(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
