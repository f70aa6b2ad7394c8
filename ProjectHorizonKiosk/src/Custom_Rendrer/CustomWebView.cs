/*
 * A Xamarin.Forms view with a bindable Uri and a single callback slot: RegisterAction sets the
 * callback, InvokeAction forwards string data to it, and Cleanup clears it.
 */
using System;
using Xamarin.Forms;

namespace ProjectHorizonKiosk.Custom_Rendrer
{
    public class CustomWebView:View
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(propertyName: "Uri", returnType: typeof(string), declaringType: typeof(CustomWebView), defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        Action<string>action;

        /// <summary>
        /// Only one callback is kept, so registering again replaces the previous one.
        /// </summary>
        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // Calls made with no callback registered, or with null data, are dropped silently.
            if(action == null || data == null)
                return;
            action.Invoke(data);
        }
    }
}
