// Plain stand-in of the Android host: the modal pages of one main page. Setting a new main page
// starts a new set, as a device's platform does, so modals shown over the old one are gone.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    sealed class ModalNavigation : INavigation
    {
        readonly List<Page> _modals = new List<Page>();

        public IReadOnlyList<Page> ModalStack => _modals;

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            _modals.Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = _modals[_modals.Count - 1];
            _modals.RemoveAt(_modals.Count - 1);
            return Task.FromResult(page);
        }

        public IReadOnlyList<Page> NavigationStack => throw new NotSupportedException();
        public void InsertPageBefore(Page page, Page before) => throw new NotSupportedException();
        public Task<Page> PopAsync() => throw new NotSupportedException();
        public Task<Page> PopAsync(bool animated) => throw new NotSupportedException();
        public Task PopToRootAsync() => throw new NotSupportedException();
        public Task PopToRootAsync(bool animated) => throw new NotSupportedException();
        public Task PushAsync(Page page) => throw new NotSupportedException();
        public Task PushAsync(Page page, bool animated) => throw new NotSupportedException();
        public void RemovePage(Page page) => throw new NotSupportedException();
    }
}
