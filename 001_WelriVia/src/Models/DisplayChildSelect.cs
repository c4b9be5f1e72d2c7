/*
 * Holds one pupil's id, name parts, picture and selection flags for a child-picking list. Setters
 * for the id, the two checkbox flags and the branch id raise PropertyChanged so bound views
 * refresh. The picture, byte and name members are plain auto-properties, so later changes to them
 * don't reach a bound view.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace WelriVia.Models
{
    public class DisplayChildSelect : INotifyPropertyChanged
    {
        //this is for selecting which children a new observation applies to
        public int child1ID;
        public int Child1ID
        {
            //id of the pupil
            get { return child1ID; }
            set
            {
                // The field is written before the event fires so a handler reading Child1ID gets
                // the new value; the event fires even when the value is unchanged.
                child1ID = value;
                OnPropertyChanged("Child1ID");
            }
        }
        public ImageSource Child1Thumb { get; set; }   //profle picture for display
        public byte[] Child1ThumbByte { get; set; }
        public string Child1Name { get; set; }      //name for display
        public string Child1FirstName { get; set; }
        public string Child1LastName { get; set; }

        //child 1
        public bool child1Selected;
        public bool Child1Selected //state of the select child checkbox
        {
            get { return child1Selected; }
            set
            {
                child1Selected = value;
                OnPropertyChanged("Child1Selected");
            }
        }

        public bool child1CheckboxOn;
        public bool Child1CheckboxOn //state of the select child checkbox
        {
            get { return child1CheckboxOn; }
            set
            {
                child1CheckboxOn = value;
                OnPropertyChanged("Child1CheckboxOn");
            }
        }

        public int child1BranchID;
        public int Child1BranchID
        {
            get { return child1BranchID; }
            set
            {
                child1BranchID = value;
                OnPropertyChanged("Child1BranchID");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers PropertyChanged is null, so raising is skipped; the name passed
            // must match the property name exactly or bindings ignore it.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
