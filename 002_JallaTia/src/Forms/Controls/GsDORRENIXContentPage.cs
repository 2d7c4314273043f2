/*
 * Base page that gives every derived page the app background, a one-call OK alert, an appearance
 * flag and a main-thread helper.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
    public class GsDORRENIXContentPage : ContentPage
    {
        public GsDORRENIXContentPage()
        {
            BackgroundColor = Konstanten.Farben.ContentPageBackground;            
        }

        /// <summary>
        /// A null or whitespace title falls back to a fixed default title. The returned task
        /// completes when the user dismisses the alert.
        /// </summary>
        public Task ShowAlert(string message, string title = null)
        {
            return DisplayAlert(String.IsNullOrWhiteSpace(title) ? "GEORG" : title, message, "OK");
        }

        /// <summary>
        /// Starts false, is set true in OnAppearing and false again in OnDisappearing.
        /// </summary>
        public bool IsAppeared { get; private set; } = false;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            IsAppeared = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            IsAppeared = false;
        }

        public async Task InvokeOnMainThreadAsync(Action action)
        {
            await MainThread.InvokeOnMainThreadAsync(action);
        }

    }
}
