/*
 * Builds the app's data source and shares it with pages through Application.Current.Properties,
 * along with the first saved user's details and the app settings, creating default settings when
 * none are stored. OnStart then starts App Center analytics and crash reporting and opens a
 * SplashPage inside a NavigationPage. Exceptions in either step are reported with
 * Crashes.TrackError instead of being thrown.
 */
using BradaVio.MobileClasses;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace BradaVio
{
    public partial class App : Application
    {
        public DataSrcApp gDataSrc;

        public App()
        {
            try
            {
                InitializeComponent();

                // Add throws if "DataSource" is already present, which jumps to the catch and
                // skips all later setup.
                Current.Properties.Add("DataSource", new DataSrcApp());
                // Reading the instance back means the field and the shared property refer to the
                // same object.
                gDataSrc = (DataSrcApp)Current.Properties["DataSource"];

                var ru = gDataSrc.LoadUser();
                // Only the first user is used; a null or empty list leaves the user properties
                // unset.
                if (ru != null)
                    if (ru.Count > 0)
                    {
                        Current.Properties["userid"] = ru[0].Id;
                        Current.Properties["username"] = ru[0].UserName;
                        Current.Properties["st"] = ru[0].st;
                    }

                AppSettings appSettings = gDataSrc.LoadAppSettings();
                if (appSettings == null)
                {
                    appSettings = new AppSettings() { ts = DateTime.MinValue, server = "appserver.example" };
                    // Saving the defaults right away means later launches load them instead of
                    // creating them again.
                    gDataSrc.SaveAppSettings(appSettings);
                }
                Current.Properties.Add("AppSettings", appSettings);
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string> {
                            {"Screen", this.GetType().FullName},
                            {"Method", ex.StackTrace},
                            {"Error", ex.Message }
                          };
                Crashes.TrackError(ex, attributes);
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        protected override void OnStart()
        {
            try
            {
                base.OnStart();
                Microsoft.AppCenter.AppCenter.Start("ios=YOUR_IOS_APP_SECRET;android=YOUR_ANDROID_APP_SECRET;",
                      typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
                    // If AppCenter.Start throws, this line is skipped and no main page is set
                    // here.
                    MainPage = new NavigationPage(new SplashPage());
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string> {
                            {"Screen", this.GetType().FullName},
                            {"Method", ex.StackTrace},
                            {"Error", ex.Message }
                          };
                Crashes.TrackError(ex, attributes);
            }
        }

    }
}
