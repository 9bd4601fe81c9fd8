/*
 * Shows one day's entries for the current user and opens a type-specific editor page, either for
 * an existing entry (mode 1) or a blank one (mode 0). A new entry begins with a NewEntry modal,
 * which is given a reference to this page. When that modal pops, the value in addnewselection
 * picks the editor. The handler that reads it is subscribed just before the modal is pushed and
 * removed once it has run for that modal. Failures in the event handlers are reported to App
 * Center instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorsaRen;
using Microsoft.AppCenter.Crashes;
using Entry = DorsaRen.Entry;

namespace BradaVio.Screens {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DayEntries : ContentPage {
        ObservableCollection<Entry> entries;
        /// <summary>
        /// Passed by ref to every editor and to NewEntry, so they act on this field itself rather
        /// than on a copy.
        /// </summary>
        Day _Day;
        Image splashImage;
        DataSrcApp dsa;
        /// <summary>
        /// Editor index read when the modal pops, 0 to 5 in the order of the switch in
        /// HandleModalPopping; -1 matches no case, so nothing opens.
        /// </summary>
        public int addnewselection = 0;
        NewEntry _NewEntrySelectionModal;

        public DayEntries(Day DaySelected) {
            // The cast throws if the "DataSource" property is missing or of another type.
            dsa = (DataSrcApp)Application.Current.Properties["DataSource"];
            BackgroundImageSource = ImageSource.FromResource("BradaVio.Images.bg.png");
            _Day = DaySelected;
            this.InitializeComponent();
            Title = DaySelected.Date.ToString("yyyy-MM-dd");
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Reloads on every appearance, so changes made in an editor show up after navigating
            // back; entries are sorted by StartTime.
            listView.ItemsSource = entries = new ObservableCollection<Entry>(dsa.GetEntriesForDay(_Day.Date.ToString("yyyy-MM-dd HH:mm:ss"), Application.Current.Properties["userid"].ToString()).OrderBy(ent => ent.StartTime));
        }

        private async void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            try {
                // Clearing SelectedItem below raises this event again with a null item, and this
                // check ends that second call.
                if (e.SelectedItem == null) {
                    return;
                }

                // A mainType that matches no case opens nothing but still clears the selection.
                switch ((e.SelectedItem as Entry).mainType) {
                    case "Field":
                        await Navigation.PushAsync(new FieldEntry(ref _Day, 1, (Entry)e.SelectedItem));
                        break;
                    case "Pump Jack":
                        await Navigation.PushAsync(new PmpJackEntry(ref _Day, 1, (Entry)e.SelectedItem));
                        break;
                    case "Shop":
                        await Navigation.PushAsync(new ShopEntry(ref _Day, 1, (Entry)e.SelectedItem));
                        break;
                    case "Coil Build":
                        await Navigation.PushAsync(new CoilBuildEntry(ref _Day, 1, (Entry)e.SelectedItem));
                        break;
                    case "Office":
                        await Navigation.PushAsync(new OfficeEntry(ref _Day, 1, (Entry)e.SelectedItem));
                        break;
                    case "Maintenance":
                        await Navigation.PushAsync(new MaintenanceEntry(ref _Day, 1, (Entry)e.SelectedItem));
                        break;
                }

                // Clearing the selection lets the same row be tapped again.
                listView.SelectedItem = null;
            } catch(Exception ex) {
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", ex.StackTrace },
                    { "Error", ex.Message }
                };

                Crashes.TrackError(ex, properties);
            }
        }

        void AddNew_Clicked(object sender, EventArgs e) {
            try {
                ShowModalPage();
                // Repeats the reset because ShowModalPage is async void and returns at its first
                // await.
                addnewselection = -1;
            } catch (Exception ex) {
                var properties = new Dictionary<string, string>
                        {
                            { "Screen", GetType().FullName },
                            { "Method", ex.StackTrace },
                            { "Error", ex.Message }
                        };

                Crashes.TrackError(ex, properties);
            }
        }

        async void ShowModalPage() {
            try {
                DayEntries DE = this;
                addnewselection = -1;
                // DE is a local copy of this, needed because ref cannot be applied to this
                // directly.
                _NewEntrySelectionModal = new NewEntry(ref _Day, ref DE);
                // Must be attached before the push so the pop of this modal is seen.
                Application.Current.ModalPopping += HandleModalPopping;

                await Application.Current.MainPage.Navigation.PushModalAsync(_NewEntrySelectionModal);
            } catch(Exception ex) {
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", ex.StackTrace },
                    { "Error", ex.Message }
                };

                Crashes.TrackError(ex, properties);
            }
        }

        async void HandleModalPopping(object sender, ModalPoppingEventArgs e) {
            try {
                // ModalPopping is app-wide, so pops of other modals are ignored.
                if (e.Modal == _NewEntrySelectionModal) {
                    switch (addnewselection) {
                        case 0:
                            await Navigation.PushAsync(new FieldEntry(ref _Day, 0));
                            break;
                        case 1:
                            await Navigation.PushAsync(new PmpJackEntry(ref _Day, 0));
                            break;
                        case 2:
                            await Navigation.PushAsync(new ShopEntry(ref _Day, 0));
                            break;
                        case 3:
                            await Navigation.PushAsync(new CoilBuildEntry(ref _Day, 0));
                            break;
                        case 4:
                            await Navigation.PushAsync(new OfficeEntry(ref _Day, 0));
                            break;
                        case 5:
                            await Navigation.PushAsync(new MaintenanceEntry(ref _Day, 0));
                            break;
                    }

                    _NewEntrySelectionModal = null;
                    // Unsubscribing keeps one handler per modal, since each ShowModalPage
                    // subscribes again.
                    Application.Current.ModalPopping -= HandleModalPopping;
                }
            } catch(Exception ex) {
                var properties = new Dictionary<string, string>
                        {
                            { "Screen", GetType().FullName },
                            { "Method", ex.StackTrace },
                            { "Error", ex.Message }
                        };

                Crashes.TrackError(ex, properties);
            }
        }
    }
}
