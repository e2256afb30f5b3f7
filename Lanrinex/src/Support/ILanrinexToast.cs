/*
 * Offers a long alert and a short alert, each taking only a message string.
 */
namespace Lanrinex.Support
{
    public interface ILanrinexToast
    {
        void LongAlert(string message);

        void ShortAlert(string message);
    }
}
