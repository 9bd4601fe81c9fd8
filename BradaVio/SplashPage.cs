/*
 * Shows a white splash screen with a centred image and no navigation bar. When the page appears,
 * it waits for the image animation and then replaces the app's main page. A stored "userid"
 * property leads to MainPage inside a NavigationPage, and otherwise to the login screen.
 */
using System;

using Xamarin.Forms;

namespace BradaVio
{
	public class SplashPage : ContentPage
	{
		Image splashImage;
		public SplashPage ()
		{
            NavigationPage.SetHasNavigationBar(this, false);

			var layout = new AbsoluteLayout();

            splashImage = new Image
            {
                Source = ImageSource.FromResource("BradaVio.Images.pegasus_splash.png"),
                WidthRequest = 300.0,
                HeightRequest = 300.0
            };

			AbsoluteLayout.SetLayoutFlags (splashImage, AbsoluteLayoutFlags.PositionProportional);
            // Position flags make 0.5, 0.5 the centre of the layout, and AutoSize lets the image
            // take its 300×300 request.
            AbsoluteLayout.SetLayoutBounds(splashImage, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            layout.Children.Add(splashImage);

            BackgroundColor = Color.FromHex("#ffffff");
            Content = layout;
		}

		protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Awaiting the 2000 ms scale animation keeps the splash on screen before navigation.
            await splashImage.ScaleTo(1, 2000);

            if (Application.Current.Properties.ContainsKey("userid"))
            {
                Application.Current.MainPage = new NavigationPage(new MainPage());
            }
            else
            {
                // The login screen is set directly, without a NavigationPage wrapper.
                Application.Current.MainPage = new BradaVio.Screens.LogIn();
            }
        }
	}
}
