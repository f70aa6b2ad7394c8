/*
 * Builds a page whose content is one grid: the view set through MyContent is inserted at index 0,
 * under the busy indicator and the message box that the constructor adds. Later children of a Grid
 * draw over earlier ones, so the spinner and the message always sit on top of the page's own view.
 * Subclasses set MyContent, and callers use the two public methods to toggle the spinner and post
 * messages.
 */
using ProjectHorizonKiosk.CustomControls;
using Xamarin.Forms;

namespace ProjectHorizonKiosk.CustomViews
{
    /// <summary>
    /// Lays the page's own view (MyContent) under a busy indicator and a message box.
    /// </summary>
    public class MyBaseContentPage : ContentPage
    {
        /// <summary>
        /// The propertyChanged callback gets both values, so replacing MyContent removes the
        /// previous view before inserting the new one, and the grid never holds two page views.
        /// </summary>
        public static readonly BindableProperty MyContentProperty = BindableProperty.Create("MyContent", typeof(View), typeof(MyBaseContentPage), null,
            propertyChanged: (bindable, oldValue, newValue) => ((MyBaseContentPage)bindable).SetMyContent((View)oldValue, (View)newValue));
        public View MyContent
        {
            get { return (View)GetValue(MyContentProperty); }
            set { SetValue(MyContentProperty, value); }
        }

        private readonly Grid container = new Grid();
        private readonly ActivityIndicator progressIndicator = new ActivityIndicator { IsVisible = false, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        private readonly CustomMessage mainMessage = new CustomMessage { VerticalOptions = LayoutOptions.End, Margin = 10 };

        public MyBaseContentPage()
        {
            container.Children.Add(progressIndicator);
            container.Children.Add(mainMessage);
            Content = container;
        }

        private void SetMyContent(View oldContent, View newContent)
        {
            if (oldContent != null)
                container.Children.Remove(oldContent);
            // Index 0 keeps the new view beneath the indicator and the message, which share the
            // grid's single cell with it.
            if (newContent != null)
                container.Children.Insert(0, newContent);
        }

        public void ShowIndeterminateProgressBar(bool isVisible)
        {
            // Running follows visibility, so a hidden spinner does not keep animating.
            progressIndicator.IsVisible = progressIndicator.IsRunning = isVisible;
        }

        /// <summary>
        /// Shows the text again even when it repeats the last one, and hides it after the
        /// message box's timeout.
        /// </summary>
        public void ShowMainMessageFrame(string text)
        {
            // A bindable property reacts only to a value that differs, so passing through null
            // makes repeated text a real change; the Autohide toggle does the same for the hiding.
            mainMessage.MainMessage = null;
            mainMessage.MainMessage = text;
            mainMessage.Autohide = false;
            mainMessage.Autohide = true;
        }
    }
}
