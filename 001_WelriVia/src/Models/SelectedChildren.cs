/*
 * Wraps a list of DisplayChildSelect rows so a view can bind to the pupils offered for an
 * observation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace WelriVia.Models
{
    public class SelectedChildren : INotifyPropertyChanged
    {
        List<DisplayChildSelect> observationChildren = new List<DisplayChildSelect>();
        public List<DisplayChildSelect> ObservationChildren
        {
            get
            {
                return observationChildren;
            }
            set
            {
                // Only replacing the whole list raises ObservationChildren; adding or removing
                // items raises nothing, since List<T> has no change notification.
                observationChildren = value;
                OnPropertyChanged("ObservationChildren");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
