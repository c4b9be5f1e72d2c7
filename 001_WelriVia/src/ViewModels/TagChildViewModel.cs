using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelriVia.Models;
using Xamarin.Forms;

namespace WelriVia.ViewModels
{
    /// <summary>
    /// View model for the tag-children screen. Lists every stored child, with those whose ids are
    /// in the comma-joined childList already selected.
    /// </summary>
    public class TagChildViewModel
    {
        public List<DisplayChildSelect> ChildrenSelect { get; } = new List<DisplayChildSelect>();

        public TagChildViewModel(string childList)
        {
            // A null or empty childList selects no child.
            string[] selectedIds = (childList ?? "").Split(',');

            List<Child> children = App.ObservationDatabase.GetAllTableItems<Child>();

            foreach (Child child in children)
            {
                DisplayChildSelect dc = new DisplayChildSelect()
                {
                    Child1ID = child.PupilID,
                    Child1Name = child.PupilFirstName + " " + child.PupilLastName,
                    Child1FirstName = child.PupilFirstName,
                    Child1LastName = child.PupilLastName,
                    Child1Thumb =
                        child.PupilThumbnail.Length != 0 ? ImageSource.FromStream(() =>
                            new MemoryStream(child.PupilThumbnail)) : ImageSource.FromFile("child_face.png"),
                    Child1ThumbByte = child.PupilThumbnail,
                    Child1Selected = selectedIds.Contains(child.PupilID.ToString()),
                    Child1CheckboxOn = true,
                    Child1BranchID = child.BranchID
                };

                ChildrenSelect.Add(dc);
            }
        }

        /// <summary>
        /// Hands the whole selection list back to the create-observation screen before leaving.
        /// </summary>
        public Command PageBackCommand
        {
            get
            {
                return new Command(async () =>
                {
                    MessagingCenter.Send<TagChildViewModel, List<DisplayChildSelect>>(this, "UpdateChildren", ChildrenSelect);
                    await Shell.Current.GoToAsync("..");
                });
            }
        }
    }
}
