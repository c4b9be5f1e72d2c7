using WelriVia.Services;

namespace WelriVia.Helpers
{
    /// <summary>
    /// Sends error reports to the web api without waiting for them.
    /// </summary>
    public static class ErrorHelper
    {
        /// <summary>
        /// Each report gets its own DatabaseService, since the web client's HttpClient can't have
        /// its base address and timeout set again once it has sent a request.
        /// </summary>
        public static async void PostError(string stackTrace)
        {
            await new DatabaseService().PostError(stackTrace);
        }
    }
}
