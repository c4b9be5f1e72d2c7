/*
 * Builds the view for one entry of a bindable list. Each view is a vertical block with a bottom
 * margin: a horizontal row with a bold "Time" caption followed by the bound Time value, then the
 * bound Status in bold, and below it the bound Comment. Every label uses the "LabelThemed" style
 * from the first element in parentValues that defines it, else from the application resources.
 * parentValues must be set before LoadDataTemplate runs, because the style lookup walks it.
 */
using WelriVia.LanguageResources;
using Xamarin.Forms;

namespace WelriVia.Views
{
	public partial class WellbeingPage : ContentPage
	{
		private sealed class WellbeingEntryTemplate
		{
			internal object[] parentValues;
			internal WellbeingPage root;
			public WellbeingEntryTemplate()
			{
			}
			/// <summary>
			/// Returns a new view tree on each call; all binding paths resolve against the list
			/// item that becomes the view's binding context.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var entryLayout = new StackLayout
				{
					Margin = new Thickness(0.0, 0.0, 0.0, 30.0)
				};

				var headerLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				Grid.SetRow(headerLayout, 1);
				Grid.SetColumn(headerLayout, 0);

				var timeLabel = new Label
				{
					Style = FindThemedLabelStyle(),
					Margin = new Thickness(0.0, 0.0, 30.0, 0.0)
				};
				var timeCaption = new Span
				{
					Text = AppResources.Time,
					FontAttributes = FontAttributes.Bold
				};
				var timeValue = new Span();
				timeValue.SetBinding(Span.TextProperty, "Time");
				timeLabel.FormattedText = new FormattedString
				{
					Spans = { timeCaption, timeValue }
				};
				headerLayout.Children.Add(timeLabel);

				var statusLabel = new Label
				{
					Style = FindThemedLabelStyle()
				};
				statusLabel.SetBinding(Label.TextProperty, "Status");
				statusLabel.FontAttributes = FontAttributes.Bold;
				headerLayout.Children.Add(statusLabel);
				entryLayout.Children.Add(headerLayout);

				var commentLabel = new Label
				{
					Style = FindThemedLabelStyle()
				};
				commentLabel.SetBinding(Label.TextProperty, "Comment");
				// Ties the comment's requested width to the item's ScreenMaxWidth, so long text
				// wraps at that width.
				commentLabel.SetBinding(VisualElement.WidthRequestProperty, "ScreenMaxWidth");
				entryLayout.Children.Add(commentLabel);
				return entryLayout;
			}

			private Style FindThemedLabelStyle()
			{
				// A null parentValues throws here; an empty array goes straight to the application
				// lookup.
				foreach (object parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources.TryGetValue("LabelThemed", out object style))
					{
						return (Style)style;
					}
				}
				// The indexer throws KeyNotFoundException if the application resources lack
				// "LabelThemed".
				return (Style)Application.Current.Resources["LabelThemed"];
			}
		}
		private sealed partial class WellbeingGroupTemplate
		{
			internal object[] parentValues;
			internal WellbeingPage root;
			public WellbeingGroupTemplate()
			{
			}
		}
	}
}
