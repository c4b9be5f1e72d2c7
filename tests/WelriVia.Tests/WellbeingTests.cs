/*
 * Signs in, opens the Wellbeing page and waits for its view model's summary. It then changes the
 * date and the child through Touch helpers and checks the result two ways: Records gives the child
 * count of each of the five lists, and Shown gives the visible label texts. Every check waits
 * through phone.Until, because the summary loads asynchronously after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelriVia.Views;
using WelriVia.Views.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelriVia.Tests
{
    public class WellbeingTests
    {
        // Labels as the screen shows them, spans joined.
        static List<string> Shown() => Touch.Visible().OfType<Label>().Select(l => l.Text ?? l.FormattedText?.ToString()).ToList();

        // Records listed under toileting, sleeping, bottle feeds, accidents and medication.
        static string Records(Page page) => string.Join(" ", new[] { "ToiletingList", "SleepingList", "BottleFeedsList", "AccidentsList", "MedicationsList" }
            .Select(name => page.FindByName<StackLayout>(name).Children.Count));

        [Fact]
        public void WellbeingShowsTheDailySummaryOfTheChosenChildAndDay()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    phone.SignIn();
                    phone.Tap("Wellbeing");
                    var page = phone.PageOf<WellbeingPage>();
                    var model = (WellbeingViewModel)page.BindingContext;
                    // Counting before Wellbeing is set would read lists that are not yet filled.
                    phone.Until(() => model.Wellbeing != null, "today's summary");
                    // The first day chosen has no records, so every count is zero, yet the arrival
                    // label still shows its prefix.
                    Assert.Equal("0 0 0 0 0", Records(page));
                    Assert.Contains("Arrived: ", Shown());

                    Touch.ChooseDate(new DateTime(2025, 3, 14));
                    // "2 1 1 1 1" means two toileting records and one each of sleeping, bottle
                    // feeds, accidents and medication.
                    phone.Until(() => Records(page) == "2 1 1 1 1", "Amy's records of 14/03/2025");
                    var shown = Shown();
                    // List.Contains compares whole strings, so each text must equal an entire
                    // label.
                    foreach (var text in new[] { "Arrived: 08:05", "Departed: 17:30", "Dropped off by mum.", "Time: 10:20", "Wet", "Used the potty.",
                        "Start: 12:30", "End: 13:45", "Settled quickly.", "Amount: 150ml", "Finished it all.", "Details: Tripped in the garden and grazed her knee.",
                        "Treatment: Cleaned and a cold compress applied.", "Medication: Calpol", "Amount: 5ml", "Breakfast: 1", "Porridge",
                        "Morning snack: Apple slices", "Small drinks: 2", "Water and milk", "Good appetite today." })
                        Assert.Contains(text, shown);

                    Touch.Choose("Ben Parker");
                    phone.Until(() => Records(page) == "0 0 0 0 0", "Ben's empty day");
                    // PupilID confirms that the chosen child is the one now selected, not just
                    // that the lists are empty.
                    Assert.Equal(202, model.SelectedChild.PupilID);
                    // The earlier food text must be gone too, so the labels refresh as well as the
                    // lists.
                    Assert.DoesNotContain("Porridge", Shown());
                });
        }
    }
}
