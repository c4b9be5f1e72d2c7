/*
 * Loads the next steps of one observation from the local database and turns each into a display
 * row with a formatted date, its text and its completion flag. PageBackCommand pops the current
 * page off the navigation stack.
 */
using System;
using WelriVia.Models;
using WelriVia.Services;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace WelriVia.ViewModels
{
    public class NextStepViewModel : INotifyPropertyChanged
    {
        private DatabaseService database;
        private NavigationService navigationService;
        private ObservableCollection<DisplayNextStep> nextStepsToDisplay = new ObservableCollection<DisplayNextStep>();
        public ObservableCollection<DisplayNextStep> NextStepsToDisplay
        {
            get
            {
                return nextStepsToDisplay;
            }
            set
            {
                nextStepsToDisplay = value;
                OnPropertyChanged("NextStepsToDisplay");
            }
        }

        public NextStepViewModel(int obId)
        {
            database = new DatabaseService();
            navigationService = new NavigationService();


            // The rows are added in the order the database call returns them.
            var nextsteps = App.ObservationDatabase.GetAllObservationNextStepsByObservationID(obId);
            foreach (ObservationNextStep ns in nextsteps)
            {
                DisplayNextStep x = new DisplayNextStep()
                {
                    Date = ns.NSDate.ToString("dd/MM/yy"),
                    Text = ns.NSText,
                    Complete = ns.NSComplete
                };
                NextStepsToDisplay.Add(x);
            }
        }

        public Command PageBackCommand
        {
            get
            {
                return new Command(async () => await App.Current.MainPage.Navigation.PopAsync());
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
