using WelriVia.LanguageResources;
using WelriVia.Models;
using WelriVia.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace WelriVia.Views.ViewModels
{
    /// <summary>
    /// View model for the wellbeing page. It lists the parent's stored children and loads the
    /// daily summary of the selected child for the selected date whenever either one changes.
    /// </summary>
    public class WellbeingViewModel : INotifyPropertyChanged
    {
        #region Properties
        private DatabaseService database;
        private NavigationService navigationService;

        private List<Child> children;
        public List<Child> Children
        {
            get
            {
                return children;
            }
            set
            {
                children = value;
                NotifyPropertyChanged("Children");
            }
        }

        private Child selectedChild;
        public Child SelectedChild
        {
            get
            {
                return selectedChild;
            }
            set
            {
                selectedChild = value;
                NotifyPropertyChanged("SelectedChild");
                LoadWellbeing();
            }
        }

        private DateTime selectedDate;
        public DateTime SelectedDate
        {
            get
            {
                return selectedDate;
            }
            set
            {
                selectedDate = value;
                NotifyPropertyChanged("SelectedDate");
                LoadWellbeing();
            }
        }

        private WellbeingModel wellbeing;
        public WellbeingModel Wellbeing
        {
            get
            {
                return wellbeing;
            }
            set
            {
                wellbeing = value;
                NotifyPropertyChanged("Wellbeing");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        public WellbeingViewModel()
        {
            database = new DatabaseService();
            navigationService = new NavigationService();

            children = App.ObservationDatabase.GetAllTableItems<Child>();
            // The backing field is set, so only the child selection below loads the summary.
            selectedDate = DateTime.Today;
            SelectedChild = children.FirstOrDefault();
        }

        /// <summary>
        /// Fetches the summary of the selected child for the selected date with the key of the
        /// child's setting. The picker clears its selection to null, and then nothing is fetched.
        /// </summary>
        public async Task LoadWellbeing()
        {
            if (selectedChild == null)
            {
                return;
            }

            try
            {
                string branchKey = App.ObservationDatabase.GetBranchByBranchId(selectedChild.BranchID).BranchKey;
                Wellbeing = await database.GetWellbeingModel(branchKey, selectedDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), selectedChild.PupilID);
            }
            catch (Exception ex)
            {
                // The previous summary is cleared so it is not shown under the new child or date.
                Wellbeing = null;
                navigationService.DisplayAlert(AppResources.MenuWellbeingOption, AppResources.AccessTokenError, AppResources.Close);
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
