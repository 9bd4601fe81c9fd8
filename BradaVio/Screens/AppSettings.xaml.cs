/*
 * Edits the server address kept in the "AppSettings" application property. The constructor fills
 * the text box from that property. The button handler writes non-blank text back, saves the
 * property bag, passes the settings to the "DataSource" object, and closes the modal page. Any
 * exception goes to App Center Crashes with the screen name, stack trace and message.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;


namespace BradaVio.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppSettings : ContentPage
    {
        public AppSettings()
        {
            InitializeComponent();
            // Both "AppSettings" and "DataSource" must already be in
            // Application.Current.Properties, because a missing key throws here, outside any try
            // block.
            txtServer.Text = ((MobileClasses.AppSettings)Application.Current.Properties["AppSettings"]).server;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Blank or whitespace-only text skips the save, but the page still closes below.
                if (!string.IsNullOrEmpty(txtServer.Text) && !string.IsNullOrWhiteSpace(txtServer.Text))
                {
                    MobileClasses.AppSettings apps = (MobileClasses.AppSettings)Application.Current.Properties["AppSettings"];
                    apps.server = txtServer.Text;
                    Application.Current.Properties["AppSettings"] = apps;
                    Application.Current.SavePropertiesAsync();
                    DataSrcApp ds = (DataSrcApp)Application.Current.Properties["DataSource"];
                    ds.SaveAppSettings(apps);
                }
                // The page closes whether or not anything was saved.
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "Screen", this.GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message } };
                Crashes.TrackError(ex, properties);
            }
        }
    }
}
