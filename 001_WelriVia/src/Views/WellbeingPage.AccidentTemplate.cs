/*
 * Builds in code the item template for one accident record: a vertical stack of four labels, each
 * a bold localized caption followed by a span bound to one property of the item. Label styles are
 * looked up by key through the template's parent elements, then the page, then the application
 * resources.
 */
using WelriVia.LanguageResources;
using Xamarin.Forms;

namespace WelriVia.Views {

    public partial class WellbeingPage {

        private object LoadDataTemplate(object[] parentValues, global::WelriVia.Views.WellbeingPage root) {
            var stackLayout = new StackLayout {
                Margin = new Thickness(0, 0, 0, 30)
            };
            stackLayout.Children.Add(CreateTemplateLabel(parentValues, root, AppResources.Time, "Time", false));
            // Time keeps its natural width; this label and the two below are width-bound to the
            // bound item's ScreenMaxWidth.
            stackLayout.Children.Add(CreateTemplateLabel(parentValues, root, AppResources.Details, "Details", true));
            stackLayout.Children.Add(CreateTemplateLabel(parentValues, root, AppResources.Treatment, "Treatment", true));
            stackLayout.Children.Add(CreateTemplateLabel(parentValues, root, AppResources.ExtraSteps, "Comment", true));
            return stackLayout;
        }

        private static Label CreateTemplateLabel(object[] parentValues, WellbeingPage root, string caption, string path, bool bindWidth) {
            var label = new Label {
                Style = FindTemplateStyle(parentValues, root, "LabelThemed"),
                Margin = new Thickness(0, 0, 30, 0)
            };
            if (bindWidth) {
                label.SetBinding(VisualElement.WidthRequestProperty, "ScreenMaxWidth");
            }
            var valueSpan = new Span();
            // With no source set, the path resolves against the inherited binding context, which
            // is the templated item.
            valueSpan.SetBinding(Span.TextProperty, path);
            label.FormattedText = new FormattedString {
                Spans = {
                    new Span { Text = caption, FontAttributes = FontAttributes.Bold },
                    valueSpan
                }
            };
            return label;
        }

        private static Style FindTemplateStyle(object[] parentValues, WellbeingPage root, string key) {
            object value;
            if (parentValues != null) {
                foreach (var parent in parentValues) {
                    // Parents are searched in array order, and the first whose resources hold the
                    // key wins; parents that are not visual elements are skipped.
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out value)) {
                        return (Style)value;
                    }
                }
            }
            if (root != null && root.Resources.TryGetValue(key, out value)) {
                return (Style)value;
            }
            // Last place searched; unlike TryGetValue, this indexer does not return quietly when
            // the key is absent.
            return (Style)Application.Current.Resources[key];
        }
    }
}
