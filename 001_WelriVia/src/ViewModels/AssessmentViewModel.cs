/*
 * Builds the list of display rows for one observation's assessments, read from
 * App.ObservationDatabase, and exposes it to a bound view along with a flag for whether
 * achievement colours are shown. The constructor does all the work: it formats each assessment's
 * label, date and colour according to ConfigKey settings and adds the row to the collection.
 * Property setters raise change notifications so bindings refresh, and a command pops the current
 * page to go back.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using WelriVia.Models;
using WelriVia.Services;
using Xamarin.Forms;

namespace WelriVia.ViewModels
{
    public class AssessmentViewModel : INotifyPropertyChanged
    {
        DatabaseService database;
        NavigationService navigationService;

        bool showAssessmentColour;
        public bool ShowAssessmentColour
        {
            get => showAssessmentColour;
            set { showAssessmentColour = value; OnPropertyChanged("ShowAssessmentColour"); }
        }

        ObservableCollection<DisplayAssessment> assessmentsToDisplay = new ObservableCollection<DisplayAssessment>();
        public ObservableCollection<DisplayAssessment> AssessmentsToDisplay
        {
            get { return assessmentsToDisplay; }
            set { assessmentsToDisplay = value; OnPropertyChanged("AssessmentsToDisplay"); }
        }

        public AssessmentViewModel(int obId)
        {
            database = new DatabaseService();
            navigationService = new NavigationService();

            AssessmentsToDisplay.Clear();
            var assessments = App.ObservationDatabase.GetAllObservationAssessmentsByObservationID(obId);
            foreach (var assessment in assessments)
            {
                // The label is "[category] - outcome", cut to "[category]" when the outcome is
                // null or empty; category "Maths" with no outcome gives "[Maths]".
                var description = "[" + assessment.AssessCategory + "] - " + assessment.AssessOutcome;

                if (assessment.AssessOutcome == "" || assessment.AssessOutcome == null)
                {
                    description = "[" + assessment.AssessCategory + "]";
                }

                // The code prefix is added after the outcome check, so it precedes either label
                // form, e.g. "[C1] [Maths] - Counting".
                if (ConfigKey.ParentPortalShowAgeBands)
                {
                    description = "[" + assessment.AssessOutcomeCode + "] " + description;
                }

                // Colour maps achievement 1 to Red, 2 to Orange, 3 to Green and any other value to
                // Blue, or Transparent when achievement display is off; the date uses a dd/MM/yy
                // format.
                var displayAssessment = new DisplayAssessment
                {
                    Date = assessment.AssessDate.ToString("dd/MM/yy"),
                    Description = description,
                    Colour = ConfigKey.ParentPortalShowAchievement ? assessment.AssessAchievement == 1 ? "Red" : assessment.AssessAchievement == 2 ? "Orange" : assessment.AssessAchievement == 3 ? "Green" : "Blue" : "Transparent"
                };

                // Set inside the loop, so the flag stays false when no assessments are returned,
                // even if the setting is on.
                if (ConfigKey.ParentPortalShowAchievement == true)
                {
                    ShowAssessmentColour = true;
                }
                else
                {
                    ShowAssessmentColour = false;
                }
                AssessmentsToDisplay.Add(displayAssessment);
            }
        }



        /// <summary>
        /// Being expression-bodied, this builds a new Command on every read.
        /// </summary>
        public Command PageBackCommand => new Command(async() =>
        {
            await Application.Current.MainPage.Navigation.PopAsync();
        });
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
