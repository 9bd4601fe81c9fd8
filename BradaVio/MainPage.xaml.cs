using System;
using System.Net.Http;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DorsaRen;
using BradaVio.Screens;

namespace BradaVio {
    public partial class MainPage : ContentPage {
        DataSrcApp dsa;
        List<Day> days;
        public MainPage() {
            InitializeComponent();
            if (!Application.Current.Properties.ContainsKey("username")) {
                // Without a stored username the login screen is pushed and dsa stays unassigned,
                // so refreshList, called when the page appears, loads nothing.
                Navigation.PushModalAsync(new LogIn());
                return;
            }
            this.Title = String.Format("Logged in as {0}", Application.Current.Properties["username"]);
            // Default range covers the last 18 days up to today.
            this.dpFrom.Date = DateTime.Now.AddDays(-18);
            this.dpTo.Date = DateTime.Now;
             dsa = (DataSrcApp)Application.Current.Properties["DataSource"];
            refreshList(false);
        }

        private void mnuLogout_Activated(object sender, EventArgs e) {
            dsa.Logout();
            Xamarin.Forms.Application.Current.MainPage = new LogIn();
        }

         async private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            if (e.SelectedItem == null) {
                return; //ItemSelected is called on deselection, which results in SelectedItem being set to null
            }
            await Navigation.PushAsync(new DayEntries(e.SelectedItem as Day));
            listView.SelectedItem = null; //de-select the row
        }

        private void listView_Refreshing(object sender, EventArgs e)
        {
            this.refreshList(false);
            // refreshList is async void and not awaited, so the spinner ends before the sync and
            // reload finish.
            this.listView.EndRefresh();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            refreshList(false);
        }

        async private void refreshList(bool IsManual = false) {
            if (dsa == null)
                return;
            await dsa.SynchWithServer();
            DateTime dateFrom = this.dpFrom.Date.Date;
            DateTime dateTo = this.dpTo.Date.Date;
            // A range that ends before it starts is rejected; a single day is a valid range. The
            // alert fires only after the server sync has already run.
            if (dateFrom.CompareTo(dateTo) > 0) {
                await DisplayAlert("Error", "Invalid Range", "Ok");
                return;
            }
            days = dsa.GetDaysInRange(dateFrom, dateTo, Application.Current.Properties["userid"].ToString());
            listView.ItemsSource = days;
        }

        private void dpFromTo_DateSelected(object sender, DateChangedEventArgs e) {
            // Clamps the start date to today, then keeps the end date no earlier than the start.
            if (this.dpFrom.Date.Date.CompareTo(DateTime.Now.Date) > 0)
                this.dpFrom.Date = DateTime.Now.Date;

            if (this.dpTo.Date.Date.CompareTo(this.dpFrom.Date.Date) < 0)
                this.dpTo.Date = this.dpFrom.Date.Date;
        }

        private void Button_Clicked(object sender, System.EventArgs e) {
            this.refreshList(false);
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e) {
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
                listView.ItemsSource = days;
            else {
                // Matches any entry whose parentjobname contains the search text,
                // case-insensitively; days whose entries all have a null parentjobname never
                // match. Before the first load there are no days to search.
                var matchingDays = days?.FindAll(x => x.Entries.Any(ent => ent.parentjobname != null && ent.parentjobname.ToLower().Contains(e.NewTextValue.ToLower())));
                listView.ItemsSource = matchingDays;
            }

        }
    }
}
