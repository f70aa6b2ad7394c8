/*
 * A message banner built on a Grid, whose bindable properties push text and colour into an inner
 * frame and label on the main thread. Setting MainMessage fills the label and shows the frame.
 * Setting Autohide to true starts a delay of Autohidetimeout milliseconds, and the frame is hidden
 * when the delay ends. Tapping the frame hides it at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHorizonKiosk.CustomControls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomMessage : Grid {

        public static BindableProperty MainMessageProperty = BindableProperty.Create("MainMessage", typeof(string), typeof(CustomMessage), default(string), BindingMode.OneWay);
        public string MainMessage
        {
            get { return (string)GetValue(MainMessageProperty); }
            set { SetValue(MainMessageProperty, value); }
        }

        public static BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(CustomMessage), Color.Black, BindingMode.OneWay);
        /// <summary>
        /// The new modifier hides Grid's own BackgroundColor, so this colour is applied to the
        /// inner frame rather than to the grid; the default is black.
        /// </summary>
        public new Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public static BindableProperty AutohideProperty = BindableProperty.Create("Autohide", typeof(bool), typeof(CustomMessage), false, BindingMode.TwoWay);
        public bool Autohide
        {
            get { return (Boolean)GetValue(AutohideProperty); }
            set { SetValue(AutohideProperty, value); }
        }

        /// <summary>
        /// Delay in milliseconds before the frame hides; the default of 5000 is five seconds.
        /// </summary>
        public static BindableProperty AutohidetimeoutProperty = BindableProperty.Create("Autohidetimeout", typeof(int), typeof(CustomMessage), 5000, BindingMode.TwoWay);
        public int Autohidetimeout
        {
            get { return (int)GetValue(AutohidetimeoutProperty); }
            set { SetValue(AutohidetimeoutProperty, value); }
        }

        public CustomMessage() {
            InitializeComponent();
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
            switch (propertyName) {
                case "BackgroundColor": Device.BeginInvokeOnMainThread(() => {
                    this.message_container_frame.BackgroundColor = this.BackgroundColor;
                }); break;
                case "MainMessage": Device.BeginInvokeOnMainThread(() => {
                    this.message_label.Text = this.MainMessage;
                    this.message_container_frame.IsVisible = true;
                }); break;
                // The timer starts only when Autohide is true after a change, and it does not show
                // the frame itself.
                case "Autohide": { if (Autohide) BeginAutoHide(); break; }
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Sleeping inside Task.Run keeps the UI thread free during the wait. The hide is then
        /// posted back to the main thread.
        /// </summary>
        private async void BeginAutoHide() {
            await Task.Run(() => {
                Thread.Sleep(Autohidetimeout);
            });
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                this.message_container_frame.IsVisible = false;
            });
        }

        /// <summary>
        /// Hides the frame immediately; a pending autohide will still run and set it hidden again
        /// later.
        /// </summary>
        void MessageFrame_tapped(object sender, EventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                this.message_container_frame.IsVisible = false;
            });
        }
    }
}
