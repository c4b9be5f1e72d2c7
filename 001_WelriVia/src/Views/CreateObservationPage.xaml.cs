/*
 * Backs the page for writing a new observation: it creates and binds the view model and has it
 * fill the screen at construction and on each real size change. Two entry handlers copy the view
 * model's Title and Comment into the first UnfinishedObservation row of the observation database
 * as a draft, inserting that row when none exists.
 */
using WelriVia.LanguageResources;
using System;
using System.ComponentModel;
using WelriVia.Models;
using WelriVia.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateObservationPage : ContentPage
    {
        CreateObservationViewModel vm;
        /// <summary>
        /// Last size seen by OnSizeAllocated; both start at zero, so the first real allocation
        /// always refills the screen.
        /// </summary>
        private double width;
        private double height;
        public CreateObservationPage()
        {
            InitializeComponent();
            vm = new CreateObservationViewModel();
            BindingContext = vm;
            vm?.FillScreen();
        }
        void TitleEntry_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the first row is read, so one draft is shared: a missing row is inserted with
            // SaveTableItem, an existing one is updated in place.
            UnfinishedObservation u = App.ObservationDatabase.GetFirstTableItem<UnfinishedObservation>();
            if (u == null)
            {
                u = new UnfinishedObservation();
                if(vm != null)
                {
                    // A null Title is stored as an empty string rather than null.
                    u.Title = (vm.Title == null) ? "" : vm.Title;
                    App.ObservationDatabase.SaveTableItem(u);
                }
            }

            else
            {
                if (vm != null)
                {
                    u.Title = (vm.Title == null) ? "" : vm.Title;
                    App.ObservationDatabase.UpdateTableItem(u);
                }
            }
        }

        void CommentEntry_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UnfinishedObservation u = App.ObservationDatabase.GetFirstTableItem<UnfinishedObservation>();
            if (u == null)
            {
                // A row created here carries only the comment; its title stays at the model's
                // default until the title handler runs.
                u = new UnfinishedObservation();
                if (vm != null)
                {
                    u.Comment = (vm.Comment == null) ? "" : vm.Comment;
                    App.ObservationDatabase.SaveTableItem(u);
                }
            }

            else
            {
                if (vm != null)
                {
                    u.Comment = (vm.Comment == null) ? "" : vm.Comment;
                    App.ObservationDatabase.UpdateTableItem(u);
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // leave this page.
            return true;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Size allocation can repeat with an unchanged size, so FillScreen runs only on a real
            // change, such as a rotation from 400x800 to 800x400.
            if (this.width != width ||
                this.height != height)
            {
                this.width = width;
                this.height = height;

                // What you need to do on resize...
                vm?.FillScreen();
            }
        }
    }
}
