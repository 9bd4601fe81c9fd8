/*
 * Shows a modal page for a given day; choosing an entry type stores its index on the shared
 * DayEntries object and closes the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorsaRen;

namespace BradaVio.Screens
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewEntry : ContentPage
	{
        Day _day;
        DayEntries de;
		public NewEntry (ref Day day, ref DayEntries DE)
		{
			InitializeComponent ();
            _day = day;
            de = DE;
            // The date appears as year, month and day, dash-separated, with zero-padded two-digit
            // month and day.
            this.Title = "Adding new activity to " + day.Date.ToString("yyyy-MM-dd");
		}

        private async void entrytype_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is stored before the modal is popped, so it is already set when the page
            // closes.
            de.addnewselection = entrytype.SelectedIndex;
            await Navigation.PopModalAsync();
        }
    }
}
