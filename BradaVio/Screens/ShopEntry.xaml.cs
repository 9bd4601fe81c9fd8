/*
 * A Xamarin.Forms page for entering one shop activity on a given day: it creates a new entry,
 * edits or deletes an existing one, and stores the result through the app's shared data source.
 * The constructor seeds the pickers from the day or the target entry. The time pickers keep the
 * end date consistent with the start date. The save and delete handlers build an EntryLog record
 * from the controls, pass it to the data source, then update the day's list or leave the page.
 * Every handler reports exceptions to App Center Crashes with the page name, stack trace and
 * message.
 */
using Microsoft.AppCenter.Crashes;
using BradaVio.MobileClasses;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BradaVio.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShopEntry : ContentPage
    {
        /// <summary>
        /// Data source taken from the application properties at construction, used for every store
        /// and sync.
        /// </summary>
        DataSrcApp dsa;
        /// <summary>
        /// Page mode set by the constructor: 0 new, 1 edit; read again by the save handler.
        /// </summary>
        int eMode;
        /// <summary>
        /// Entry being edited; null in mode 0 until a save builds one. The lunch-break handler also
        /// reads it.
        /// </summary>
        DorsaRen.Entry pEntry;
        /// <summary>
        /// Day whose Entries list receives new entries and is re-sorted after a save.
        /// </summary>
        DorsaRen.Day _day;
        /// <summary>
        /// Loads the XAML controls and fetches the data source; the other constructor chains here
        /// first, so both are ready before it touches any control.
        /// </summary>
        public ShopEntry()
        {
            InitializeComponent();
            // The cast assumes the "DataSource" property was stored as a DataSrcApp; a missing key
            // or another type throws here, outside any try block.
            dsa = (DataSrcApp)Application.Current.Properties["DataSource"];
        }
        /// <summary>
        /// eMode 0 creates a new entry and 1 edits or deletes targetEntry, which must be non-null
        /// in mode 1. Any other mode opens the page but Save changes nothing before re-sorting and
        /// syncing.
        /// </summary>
        public ShopEntry(ref DorsaRen.Day day, int Mode, DorsaRen.Entry targetEntry = null) : this()
        {
            try
            {
                _day = day;
                // Both pickers start on the day's own date; in mode 1 FillEntryDataInFields
                // overwrites them with the entry's stored dates.
                dpStartDate.Date = dpEndDate.Date = _day.Date;
                eMode = Mode;
                Title = eMode == 0 ? "New Shop Activity" : "Editing Existing Task";
                pEntry = targetEntry;
                if (eMode == 1)
                {
                    FillEntryDataInFields();
                    // Only edit mode shows the delete button, so BtnShopDelete_Clicked runs with
                    // pEntry set.
                    btnShopDelete.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // The stack trace goes under the "Method" key; the same dictionary shape repeats
                // in every catch block.
                Dictionary<string, string> prop = new Dictionary<string, string>()
                            { { "Screen", GetType().FullName },
                            { "Method", ex.StackTrace },
                            { "Error", ex.Message }
                            };
                Crashes.TrackError(ex, prop);
            }
        }
        /// <summary>
        /// Copies the edited entry's values into the controls. It requires pEntry to be non-null;
        /// if it is null, the first line throws and the error is only logged.
        /// </summary>
        void FillEntryDataInFields()
        {
            try
            {
                tpStartTime.Time = pEntry.StartTime.TimeOfDay;
                tpEndTime.Time = pEntry.EndTime.TimeOfDay;
                // Dates are set after the times, so any end date AdjustDate derived from the time
                // changes is replaced by the entry's stored end date.
                dpStartDate.Date = pEntry.StartTime.Date;
                dpEndDate.Date = pEntry.EndTime.Date;
                swLunchBreak.IsToggled = pEntry.LunchBreak;
                editorDescription.Text = pEntry.Description;
                // Selecting the type raises ShopType_SelectedIndexChanged, which sets the lunch
                // switch again from pEntry.LunchBreak and shows or hides its row.
                ShopType.SelectedItem = pEntry.subType;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> prop = new Dictionary<string, string>()
                            { { "Screen", GetType().FullName },
                            { "Method", ex.StackTrace },
                            { "Error", ex.Message }
                            };
                Crashes.TrackError(ex, prop);
            }
        }
        /// <summary>
        /// Keeps the end date one day after the start date whenever the shift crosses midnight. It
        /// reacts only to Time property changes, so changing a date picker never reruns it.
        /// </summary>
        void AdjustDate(string PropertyName)
        {
            try
            {
                if (PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    // End time at or before start time means the next day: start 22:00 and end
                    // 06:00 put the end date at start date + 1. Equal times, such as 08:00 and
                    // 08:00, count as a full 24 hours. End 17:00 after start 08:00 keeps the same
                    // date.
                    dpEndDate.Date = (tpEndTime.Time.CompareTo(tpStartTime.Time) <= 0) ? dpStartDate.Date.AddDays(1) : dpStartDate.Date;
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> prop = new Dictionary<string, string>()
                            { { "Screen", GetType().FullName },
                            { "Method", ex.StackTrace },
                            { "Error", ex.Message }
                            };
                Crashes.TrackError(ex, prop);
            }
        }
        /// <summary>
        /// Both time pickers route their property changes here; AdjustDate filters out every
        /// property except Time.
        /// </summary>
        private void tpEndTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AdjustDate(e.PropertyName);
        }
        private void tpStartTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AdjustDate(e.PropertyName);
        }
        async private void btnShopSave_Clicked(object sender, EventArgs e)
        {
            // Validation runs before the try block and stops the save without touching the data
            // source.
            if (!VerifyFieldsValidity())
                return;
            try
            {
                EntryLog obj = null;
                switch (eMode)
                {
                    case 0: //New Shop Entry
                        // The ID joins the user id, "Shop", the start date as yyyyMMdd with the
                        // start time as two-digit hours, minutes and seconds, then the same for
                        // the end. A start at 08:05:00 contributes "080500" after its date. Two
                        // new entries by one user with identical start and end produce the same
                        // ID.
                        obj = new EntryLog()
                        {
                            ID = string.Format("{0}-Shop-{1}{2:00}{3:00}{4:00}{5}{6:00}{7:00}{8:00}", Application.Current.Properties["userid"].ToString(),
                                dpStartDate.Date.ToString("yyyyMMdd"), tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds,
                                dpEndDate.Date.ToString("yyyyMMdd"), tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),

                            mainType = "Shop",
                            subType = ShopType.SelectedItem.ToString(),
                            Date = dpStartDate.Date,
                            StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                            EndTime = new DateTime(dpEndDate.Date.Year, dpEndDate.Date.Month, dpEndDate.Date.Day, tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),
                            wellID = "",
                            userid = (string)Application.Current.Properties["userid"],
                            LunchBreak = swLunchBreak.IsToggled,
                            LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Description = editorDescription.Text,
                            UpdateStatus = 1,
                            SyncStatus = 1
                        };
                        // A new record is its own parent, as are edited and deleted records below.
                        obj.ParentEntryId = obj.ID;
                        pEntry = new DorsaRen.Entry();
                        pEntry = Mapper.Map<DorsaRen.Entry, EntryLog>(pEntry, obj);
                        // The list holds a mapped DorsaRen.Entry and the EntryLog record itself. A
                        // false result is reported as an overlap, and the entry is not added to
                        // the day.
                        if (!dsa.UpdateEntries(new List<DorsaRen.Entry>() { pEntry, obj }))
                        {
                            await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                            return;
                        }
                        // Added only after the data source accepts the record; the sort below then
                        // places it by start time.
                        _day.Entries.Add(pEntry);
                        break;
                    // UpdateStatus marks the kind of change (1 new, 2 edited, 3 deleted). An entry
                    // with SyncStatus 0 is set to 2, and any other SyncStatus is kept.
                    case 1: // editing mode
                        var editObj = new EntryLog()
                        {
                            ID = pEntry.ID,
                            mainType = pEntry.mainType,
                            subType = ShopType.SelectedItem.ToString(),
                            parentjobname = pEntry.parentjobname,
                            parentjobid = pEntry.parentjobid,
                            Date = dpStartDate.Date,
                            StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                            EndTime = new DateTime(dpEndDate.Date.Year, dpEndDate.Date.Month, dpEndDate.Date.Day, tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),
                            wellID = "",
                            userid = (string)Application.Current.Properties["userid"],
                            LunchBreak = swLunchBreak.IsToggled,
                            LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Description = editorDescription.Text,
                            UpdateStatus = 2,
                            SyncStatus = (pEntry.SyncStatus == 0 ? 2 : pEntry.SyncStatus)
                        };
                        editObj.ParentEntryId = editObj.ID;
                        // A fresh copy is stored, so a refused edit leaves pEntry as it was.
                        if (!dsa.UpdateEntries(new List<DorsaRen.Entry>() { Mapper.Map(new DorsaRen.Entry(), editObj), editObj }))
                        {
                            await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                            return;
                        }
                        // pEntry takes the edited values only once the store has succeeded.
                        pEntry = Mapper.Map<DorsaRen.Entry, EntryLog>(pEntry, editObj);
                        break;
                    default:
                        break;
                }
                // The list is replaced by a new collection sorted by StartTime rather than sorted
                // in place. In mode 1 this reorders the day after a changed start time.
                _day.Entries = new ObservableCollection<DorsaRen.Entry>(_day.Entries.OrderBy(ent => ent.StartTime));
                await DisplayAlert("Confirmation", "Saved", "Ok");
                // The server sync is awaited before the page closes. If it throws, the catch shows
                // the message and the page stays open, although the entry is already stored.
                await dsa.SynchWithServer();
                await Navigation.PopAsync();

            }
            catch (Exception ex)
            {
                Dictionary<string, string> prop = new Dictionary<string, string>()
                    {{ "Screen", GetType().FullName },
                    { "Method", ex.StackTrace },
                    { "Error", ex.Message } };
                Crashes.TrackError(ex, prop);
                await DisplayAlert("", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Requires a selected task type and a non-empty description; a description of only spaces
        /// passes. The type is checked first, so at most one message appears. Each alert is shown
        /// without awaiting, so the method returns false at once.
        /// </summary>
        bool VerifyFieldsValidity()
        {
            try
            {
                if (-1 == ShopType.SelectedIndex)
                {
                    DisplayAlert("Error", "Please select a valid task type", "OK");
                    return false;
                }
                if (string.IsNullOrEmpty(editorDescription.Text))
                {
                    DisplayAlert("Error", "Please enter valid description", "OK");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> prop = new Dictionary<string, string>()
                            { { "Screen", GetType().FullName },
                            { "Method", ex.StackTrace },
                            { "Error", ex.Message }
                            };
                Crashes.TrackError(ex, prop);
                // Any exception during the checks counts as invalid, so the save does not proceed.
                return false;
            }
        }

        /// <summary>
        /// Deletion sends a record with UpdateStatus 3 and deleted = true rather than removing it,
        /// so the server can learn of it; like an edit, a synced entry (SyncStatus 0) is marked 2.
        /// The entry also stays in _day.Entries here. A refused update keeps the page open.
        /// </summary>
        async private void BtnShopDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                var del = await DisplayAlert("Delete?", "Are you sure you want to delete this task?", "Yes", "No");
                if (!del)
                    return;

                // The record reuses the entry's ID and takes times and type from the current
                // controls, so unsaved edits on the page also go out with the deletion.
                var editObj = new EntryLog()
                {
                    ID = pEntry.ID,
                    mainType = pEntry.mainType,
                    subType = ShopType.SelectedItem.ToString(),
                    Date = dpStartDate.Date,
                    StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                    EndTime = new DateTime(dpEndDate.Date.Year, dpEndDate.Date.Month, dpEndDate.Date.Day, tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),
                    LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    Description = editorDescription.Text,
                    userid = (string)Application.Current.Properties["userid"],
                    LunchBreak = swLunchBreak.IsToggled,
                    UpdateStatus = 3,
                    deleted = true,
                    SyncStatus = (pEntry.SyncStatus == 0 ? 2 : pEntry.SyncStatus)
                }; editObj.ParentEntryId = editObj.ID;
                pEntry = Mapper.Map<DorsaRen.Entry, EntryLog>(pEntry, editObj);
                if (!dsa.UpdateEntries(new List<DorsaRen.Entry>() { pEntry, editObj }))
                {
                    await DisplayAlert("Error", "The entry could not be deleted", "Ok");
                    return;
                }
                await DisplayAlert("Confirmation", "Entry Deleted", "Ok");
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Dictionary<string, string> prop = new Dictionary<string, string>()
                            { { "Screen", GetType().FullName },
                            { "Method", ex.StackTrace },
                            { "Error", ex.Message }
                            };
                Crashes.TrackError(ex, prop);
                await DisplayAlert("", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// "Normal Work" is the only type that offers a lunch break. Any other type hides the
        /// switch and clears it, so its entries are saved with LunchBreak false.
        /// </summary>
        void ShopType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if ("Normal Work" == ShopType.SelectedItem.ToString())
                {
                    slLunchBreak.IsVisible = true;
                    // In edit mode, switching back to "Normal Work" restores the stored
                    // lunch-break value rather than the switch's last state. A new entry starts
                    // with it off.
                    swLunchBreak.IsToggled = pEntry != null ? pEntry.LunchBreak : false;
                }
                else
                {
                    slLunchBreak.IsVisible = swLunchBreak.IsToggled = false;
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> prop = new Dictionary<string, string>()
                            { { "Screen", GetType().FullName },
                            { "Method", ex.StackTrace },
                            { "Error", ex.Message }
                            };
                Crashes.TrackError(ex, prop);
            }
        }
    }
}
