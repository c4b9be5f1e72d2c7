using System.Collections.ObjectModel;
using WelriVia.Models;

namespace WelriVia.ViewModels
{
    /// <summary>
    /// The rows of the settings page.
    /// </summary>
    public class SettingViewModel
    {
        public ObservableCollection<SettingModel> SettingModels { get; } = new ObservableCollection<SettingModel>();
    }
}
