/*
 * Sets up the page and gives each of its five lists an item template, then makes a new
 * WellbeingViewModel the binding context. The toileting list uses the nested entry template, with
 * this page as its only parent for style lookup. The bottle feeds list builds views that show
 * time, amount and comment. FindStyle resolves "LabelThemed" from the page resources first, then
 * from the application, and returns null when neither has it.
 */
using WelriVia.LanguageResources;
using WelriVia.Views.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    public partial class WellbeingPage : ContentPage
    {
        public WellbeingPage()
        {
            // Must run first: it creates the named lists (ToiletingList and the others) that the
            // calls below use.
            InitializeComponent();
            // The object initializer sets parentValues and root before the LoadDataTemplate method
            // group is captured, so the style lookup can find the page when items are built.
            BindableLayout.SetItemTemplate(ToiletingList, new DataTemplate(new WellbeingEntryTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate));
            BindableLayout.SetItemTemplate(SleepingList, new DataTemplate(LoadDataTemplate));
            BindableLayout.SetItemTemplate(BottleFeedsList, CreateWellbeingItemTemplate());
            BindableLayout.SetItemTemplate(AccidentsList, new DataTemplate(() => LoadDataTemplate(null, this)));
            BindableLayout.SetItemTemplate(MedicationsList, new DataTemplate(new MedicationTemplate().LoadDataTemplate));
            BindingContext = new WellbeingViewModel();
        }

        private DataTemplate CreateWellbeingItemTemplate()
        {
            // The DataTemplate calls CreateWellbeingItemView once per list item, so no controls
            // are shared between items.
            return new DataTemplate(CreateWellbeingItemView);
        }

        private object CreateWellbeingItemView()
        {
            var container = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 30)
            };

            var detailsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // Row 1, column 0 are attached Grid values on the details row, which is then added to
            // a StackLayout.
            Grid.SetRow(detailsRow, 1);
            Grid.SetColumn(detailsRow, 0);

            var timeLabel = new Label
            {
                Style = FindStyle("LabelThemed"),
                Margin = new Thickness(0, 0, 30, 0)
            };
            var timeText = new FormattedString();
            timeText.Spans.Add(new Span { Text = AppResources.Time, FontAttributes = FontAttributes.Bold });
            var timeValue = new Span();
            timeValue.SetBinding(Span.TextProperty, new Binding("Time"));
            timeText.Spans.Add(timeValue);
            timeLabel.FormattedText = timeText;
            detailsRow.Children.Add(timeLabel);

            // Unlike the toileting entry, the second field here is a captioned Amount with the
            // same right margin, not a bold Status.
            var amountLabel = new Label
            {
                Style = FindStyle("LabelThemed"),
                Margin = new Thickness(0, 0, 30, 0)
            };
            var amountText = new FormattedString();
            amountText.Spans.Add(new Span { Text = AppResources.Amount, FontAttributes = FontAttributes.Bold });
            var amountValue = new Span();
            amountValue.SetBinding(Span.TextProperty, new Binding("Amount"));
            amountText.Spans.Add(amountValue);
            amountLabel.FormattedText = amountText;
            detailsRow.Children.Add(amountLabel);

            container.Children.Add(detailsRow);

            var commentLabel = new Label
            {
                Style = FindStyle("LabelThemed")
            };
            commentLabel.SetBinding(Label.TextProperty, new Binding("Comment"));
            commentLabel.SetBinding(VisualElement.WidthRequestProperty, new Binding("ScreenMaxWidth"));
            container.Children.Add(commentLabel);

            return container;
        }

        private Style FindStyle(string key)
        {
            object value;
            // A page-level hit returns at once, even when the value is not a Style, so the
            // application lookup is skipped.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                // The as-cast gives null if the stored value is not a Style.
                return value as Style;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }
            // A null Style leaves the label with default styling instead of throwing.
            return null;
        }
    }
}
