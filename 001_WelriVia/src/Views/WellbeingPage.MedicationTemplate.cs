using WelriVia.LanguageResources;
using Xamarin.Forms;

namespace WelriVia.Views {
    public partial class WellbeingPage : ContentPage {
        private sealed partial class MedicationTemplate {
            /// <summary>
            /// Builds one item as three caption/value rows bound to Medication, Time and Amount on
            /// the item's binding context.
            /// </summary>
            internal object LoadDataTemplate() {
                var container = new StackLayout();
                container.Children.Add(CreateRow(AppResources.MedicationLabel, "Medication", true));
                container.Children.Add(CreateRow(AppResources.Time, "Time", false));
                container.Children.Add(CreateRow(AppResources.Amount, "Amount", false));
                return container;
            }

            private static StackLayout CreateRow(string caption, string valuePath, bool bindWidth) {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(row, 1);
                Grid.SetColumn(row, 0);

                var label = new Label();
                // A dynamic resource, so a theme change restyles labels already built.
                label.SetDynamicResource(VisualElement.StyleProperty, "LabelThemed");
                label.Margin = new Thickness(0, 0, 30, 0);
                // Only the medication row takes its width from ScreenMaxWidth on the binding
                // context.
                if (bindWidth) {
                    label.SetBinding(VisualElement.WidthRequestProperty, "ScreenMaxWidth");
                }

                var formatted = new FormattedString();
                formatted.Spans.Add(new Span { Text = caption, FontAttributes = FontAttributes.Bold });
                var valueSpan = new Span();
                // The caption is fixed text; only this span follows the bound value.
                valueSpan.SetBinding(Span.TextProperty, valuePath);
                formatted.Spans.Add(valueSpan);
                label.FormattedText = formatted;

                row.Children.Add(label);
                return row;
            }
        }
    }
}
