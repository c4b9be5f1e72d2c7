/*
 * Builds the view for one sleep entry entirely in code. It makes a horizontal row of two labels,
 * each showing a bold Start or End caption followed by a bound time, and places a themed comment
 * label beneath that row. All values come from bindings resolved against whatever binding context
 * the returned view receives.
 */
using WelriVia.CustomViews;
using WelriVia.LanguageResources;
using WelriVia.Views.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WellbeingPage : ContentPage
    {
        /// <summary>
        /// Each call creates new spans and labels, so every entry gets its own instances. The
        /// bindings go by path name, so the context must expose StartTime, EndTime, SleepComment
        /// and ScreenMaxWidth.
        /// </summary>
        object LoadDataTemplate()
        {
            // The time spans are created before the layout because SetBinding cannot be called
            // inside an object initializer.
            var startTimeSpan = new Span();
            startTimeSpan.SetBinding(Span.TextProperty, new Binding("StartTime"));

            var endTimeSpan = new Span();
            endTimeSpan.SetBinding(Span.TextProperty, new Binding("EndTime"));

            var commentLabel = new Label()
            {
                Style = Application.Current.Resources["LabelThemed"] as Style
            };
            commentLabel.SetBinding(Label.TextProperty, new Binding("SleepComment"));
            // Binding the width request to ScreenMaxWidth makes long comments wrap within that
            // width.
            commentLabel.SetBinding(VisualElement.WidthRequestProperty, new Binding("ScreenMaxWidth"));

            var timesLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        // The 30-unit right margin separates the Start group from the End group.
                        Style = Application.Current.Resources["LabelThemed"] as Style,
                           Margin = new Thickness(0, 0, 30, 0),
                        FormattedText = new FormattedString
                        {
                            Spans =
                            {
                                new Span
                                {
                                    // The caption and the bound time share one label. For a
                                    // StartTime of 22:30, it reads as the bold Start caption
                                    // immediately followed by 22:30.
                                    Text = AppResources.Start, FontAttributes = FontAttributes.Bold,
                                },
                                startTimeSpan
                            }
                        }
                    },
                    new Label()
                    {
                      Style = Application.Current.Resources["LabelThemed"] as Style,
                      Margin = new Thickness(0, 0, 30, 0),
                        FormattedText = new FormattedString
                        {
                            Spans =
                            {
                                new Span
                                {
                                    Text = AppResources.End, FontAttributes = FontAttributes.Bold
                                },
                                endTimeSpan
                            }
                        }

                    }
                }
            };
            Grid.SetRow(timesLayout, 1);
            Grid.SetColumn(timesLayout, 0);

            // The 30-unit bottom margin adds space between consecutive entries.
            return new StackLayout()
            {

                Margin = new Thickness(0, 0, 0, 30),
                Children =
                {
                    timesLayout,
                    commentLabel
                }
            };


        }



    }



}
