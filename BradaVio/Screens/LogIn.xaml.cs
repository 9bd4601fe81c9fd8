/*
 * Handles user sign-in. The log-in button checks that both fields hold non-whitespace text, takes
 * the shared DataSrcApp from the application's "DataSource" property and passes the lowercased
 * user name, the password and "0" to its Login. On success the app's root page becomes a
 * NavigationPage around MainPage; on failure an error label is shown. Exceptions are sent to App
 * Center with context and shown in an alert.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradaVio.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogIn : ContentPage
    {
        /// <summary>
        /// Re-read from application properties on each log-in attempt.
        /// </summary>
        private DataSrcApp dsa;
        public LogIn()
        {
            InitializeComponent();
            //Want to move our cursor from our 'UserName' entry field to the 'Password' entry field when
            //return key on keyboard is pressed
            txtUserName.ReturnCommand = new Command(() => { txtPassword.Focus(); });
        }

        async void btnLogIn_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // IsNullOrWhiteSpace also catches null Text, which would otherwise throw at
                // ToLower below.
                if (txtUserName.Text == "" || string.IsNullOrWhiteSpace(txtUserName.Text) || txtPassword.Text == "" || string.IsNullOrWhiteSpace(txtPassword.Text))
                {
                    lblErrorMessage.Text = "Please enter your credentials";
                    return;
                }

                // A missing key or another type here throws, and the catch below reports it.
                dsa = (DataSrcApp)Application.Current.Properties["DataSource"];
                // Call our Login function using credentials
                if (await dsa.Login(txtUserName.Text.ToLower(), txtPassword.Text, "0"))
                {
                    //If credentials are correct, create Main Page instance
                    Application.Current.MainPage = new NavigationPage(new MainPage());
                    lblErrorMessage.Text = "";
                }
                else
                {
                    lblErrorMessage.Text = "Error: Incorrect Username/Password combination";
                }
            }
            catch (Exception ex)
            {
                // Adds screen type, stack trace and message to the crash report.
                var properties = new Dictionary<string, string>
                {
                    {"Screen", GetType().FullName },
                    {"Method", ex.StackTrace },
                    {"Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        async void mnuSettings_Activated(object sender, System.EventArgs e)
        {
            // Settings opens modally over the log-in page.
            await Navigation.PushModalAsync(new AppSettings());
        }
    }
}
