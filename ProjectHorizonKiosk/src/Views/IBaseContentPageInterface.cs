/*
 * Contract that lets shared code toggle a page's progress indicator and show its main message.
 */
namespace ProjectHorizonKiosk.Views
{
    public interface IBaseContentPageInterface
    {
        void showProgressbar(bool isVisible);
        void showMainMessage(string message);
    }
}
