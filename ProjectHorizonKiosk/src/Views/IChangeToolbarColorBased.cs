/*
 * Contract for recoloring a page's toolbar and its text from hex color strings.
 */
namespace ProjectHorizonKiosk.Views
{
    public interface IChangeToolbarColorBased
    {
        void ChangeToolbarColor(string hexcode);
        void ChangeTextColor(string hexcode);
    }
}
