/*
 * Platform contract for showing a short toast message.
 */
namespace WelriVia.Interfaces
{
    public interface IToastMessages
    {
        void ToastAlert(string message);
    }
}
