/*
 * Runs a form for creating, editing or deleting one maintenance task on a given day. The
 * constructor copies the day's date or the edited entry into the pickers, switch, editor and type
 * picker, and the time pickers' change handlers keep the end date after the start. Save and Delete
 * build an EntryLog from the fields and pass it with the matching Entry to the shared data source.
 * A refused update shows an alert and keeps the page open. Exceptions are reported to App Center
 * and do not close the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorsaRen;
using BradaVio.MobileClasses;

using Microsoft.AppCenter.Crashes;

using Entry = DorsaRen.Entry;

namespace BradaVio.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintenanceEntry : ContentPage
    {
        /// <summary>
        /// Shared data source taken from the application properties; every store and sync call on
        /// this page goes through it.
        /// </summary>
        private DataSrcApp dsa;
        /// <summary>
        /// Selects the Save path: 0 create, 1 edit; no other value is handled.
        /// </summary>
        private int eMode;
        /// <summary>
        /// The entry being edited, or after a create the entry just stored; null while a new task
        /// is still unsaved.
        /// </summary>
        private Entry pEntry;
        /// <summary>
        /// The day whose Entries list receives new tasks and is re-sorted after each save.
        /// </summary>
        private Day _day;
        public MaintenanceEntry()
        {
            InitializeComponent();
            // The cast requires the "DataSource" key to be in the application properties before
            // the page is built; this line is not inside a try block.
            dsa = (DataSrcApp)Xamarin.Forms.Application.Current.Properties["DataSource"];
        }

        /// <summary>
        /// Mode 0 creates a new entry and mode 1 edits targetEntry, which must then be non-null;
        /// any other mode opens the form but Save changes nothing.
        /// </summary>
        public MaintenanceEntry(ref Day day, int Mode, Entry targetEntry = null) : this()
        {
            try
            {
                _day = day;
                // Both pickers start on the day's date; in edit mode the stored dates replace
                // them.
                dpStartDate.Date = dpEndDate.Date = _day.Date;
                eMode = Mode;
                // Any mode other than 0 gets the editing title.
                Title = eMode == 0 ? "New Maintenance Activity" : "Editing Existing Task";
                pEntry = targetEntry;
                if (eMode == 1)
                {
                    FillEntryDataInFields();
                    // Delete is offered only in edit mode, so the delete handler can rely on
                    // pEntry being set.
                    btnMaintenanceDelete.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, leaving a partly filled form rather than an unopened
                // page.
                var attributes = new Dictionary<string, string> { { "Screen", GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message } };
                Crashes.TrackError(ex, attributes);
            }
        }

        private void FillEntryDataInFields()
        {
            try
            {
                // Times are set before dates because each time change runs AdjustDate, which
                // rewrites the end date; setting the dates afterwards keeps the stored values.
                tpStartTime.Time = pEntry.StartTime.TimeOfDay;
                tpEndTime.Time = pEntry.EndTime.TimeOfDay;
                dpStartDate.Date = pEntry.StartTime.Date;
                dpEndDate.Date = pEntry.EndTime.Date;
                swLunchBreak.IsToggled = pEntry.LunchBreak;
                editorDescription.Text = pEntry.Description;
                // Setting the type raises MaintenanceType_SelectedIndexChanged, which sets the
                // lunch switch again from pEntry.
                MaintenanceType.SelectedItem = pEntry.subType;
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string> { { "Screen", GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message } };
                Crashes.TrackError(ex, attributes);
            }

        }

        private void AdjustDate(string PropertyName)
        {
            try
            {
                // PropertyChanged fires for every picker property, so only Time changes move the
                // end date.
                if (PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    // An end time at or before the start time is read as crossing midnight: start
                    // 22:00, end 06:00 puts the end date one day after the start date; equal times
                    // also give the next day, a 24-hour span.
                    dpEndDate.Date = tpEndTime.Time.CompareTo(tpStartTime.Time) <= 0 ? dpStartDate.Date.AddDays(1) : dpStartDate.Date;
                }
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string> { { "Screen", GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message } };
                Crashes.TrackError(ex, attributes);
            }

        }

        private void tpEndTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AdjustDate(e.PropertyName);
        }

        private void tpStartTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AdjustDate(e.PropertyName);
        }

        private async void btnMaintenanceSave_Clicked(object sender, EventArgs e)
        {
            // Validation failures return before any record is built, so nothing is stored.
            if (!VerifyFieldsValidity()) return;

            try
            {
                EntryLog updateLog;

                switch (eMode)
                {
                    case 0:
                        // The ID joins the user id, "-Maintenance-", the start date as yyyyMMdd
                        // with the start time as HHmmss, then the same for the end; a start at
                        // 8:05:00 contributes "080500". Two tasks by one user with identical start
                        // and end get the same ID.
                        updateLog = new EntryLog
                        {
                            ID = $"{Xamarin.Forms.Application.Current.Properties["userid"].ToString()}-Maintenance-{dpStartDate.Date.ToString("yyyyMMdd")}{tpStartTime.Time.Hours:00}{tpStartTime.Time.Minutes:00}{tpStartTime.Time.Seconds:00}{dpEndDate.Date.ToString("yyyyMMdd")}{tpEndTime.Time.Hours:00}{tpEndTime.Time.Minutes:00}{tpEndTime.Time.Seconds:00}",
                            mainType = "Maintenance",
                            subType = MaintenanceType.SelectedItem.ToString(),
                            Date = dpStartDate.Date,
                            StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                            EndTime = new DateTime(dpEndDate.Date.Year, dpEndDate.Date.Month, dpEndDate.Date.Day, tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),
                            wellID = "",
                            userid = (string)Xamarin.Forms.Application.Current.Properties["userid"],
                            LunchBreak = swLunchBreak.IsToggled,
                            LastModifiedAt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Description = editorDescription.Text,
                            UpdateStatus = 1,
                            SyncStatus = 1
                        };
                        // The log points back to the entry it describes by sharing its ID.
                        updateLog.ParentEntryId = updateLog.ID;

                        pEntry = new Entry();
                        pEntry = Mapper.Map<Entry, EntryLog>(pEntry, updateLog);

                        // The entry and its log go to the store in one call; on a false result
                        // nothing is added to the day and the page stays open for new times.
                        if (!dsa.UpdateEntries(new List<Entry> { pEntry, updateLog }))
                        {
                            await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                            return;
                        }
                        // The day gains the entry only after the store has accepted it.
                        _day.Entries.Add(pEntry);
                        break;

                    case 1:
                        // Type, parent job and sync state are copied from the existing entry so an
                        // edit changes only the fields shown on the form.
                        updateLog = new EntryLog
                        {
                            ID = pEntry.ID,
                            mainType = pEntry.mainType,
                            subType = MaintenanceType.SelectedItem.ToString(),
                            parentjobname = pEntry.parentjobname,
                            parentjobid = pEntry.parentjobid,
                            Date = dpStartDate.Date,
                            StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                            EndTime = new DateTime(dpEndDate.Date.Year, dpEndDate.Date.Month, dpEndDate.Date.Day, tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),
                            wellID = "",
                            userid = (string)Xamarin.Forms.Application.Current.Properties["userid"],
                            LunchBreak = swLunchBreak.IsToggled,
                            LastModifiedAt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Description = editorDescription.Text,
                            UpdateStatus = 2,
                            SyncStatus = pEntry.SyncStatus == 0 ? 2 : pEntry.SyncStatus
                        };
                        // As in create, the log shares the entry's ID as its parent.
                        updateLog.ParentEntryId = updateLog.ID;

                        // A fresh copy is stored, so a refused edit leaves pEntry as it was.
                        if (!dsa.UpdateEntries(new List<Entry> { Mapper.Map(new Entry(), updateLog), updateLog }))
                        {
                            await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                            return;
                        }
                        // pEntry takes the edited values only after the store has accepted them.
                        pEntry = Mapper.Map<Entry, EntryLog>(pEntry, updateLog);
                        break;

                    default:
                        // Any other mode stores nothing but still confirms, syncs and closes the
                        // page.
                        break;
                }

                // Entries is replaced with a new collection ordered by StartTime, so a new or
                // moved task lands in time order.
                _day.Entries = new ObservableCollection<Entry>(_day.Entries.OrderBy(ent => ent.StartTime));
                await DisplayAlert("Confirmation", "Saved", "Ok");
                // Sync runs after the confirmation and before leaving; if it throws, the catch
                // shows the message and the page stays open although the save already succeeded.
                await dsa.SynchWithServer();
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string> { { "Screen", this.GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message } };
                Crashes.TrackError(ex, attributes);
                // The raw exception message is shown because the user has no other sign that the
                // save failed.
                await DisplayAlert("", ex.Message, "Ok");
            }
        }


        private bool VerifyFieldsValidity()
        {
            try
            {
                // SelectedIndex is -1 when no task type has been chosen.
                if (-1 == MaintenanceType.SelectedIndex)
                {
                    // The alert is not awaited, so false is returned while it is still showing.
                    DisplayAlert("Error", "Please select a valid task type", "OK");
                    return false;
                }

                // Null or empty text is rejected; text of only spaces passes.
                if (String.IsNullOrEmpty(editorDescription.Text))
                {
                    DisplayAlert("Error", "Please enter valid description", "OK");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string> { { "Screen", GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message } };
                Crashes.TrackError(ex, attributes);
                // An exception during validation counts as invalid, so Save does nothing.
                return false;
            }
        }

        /// <summary>
        /// Deletion is sent as an update log with UpdateStatus 3 and deleted set, built from the
        /// current field values.
        /// </summary>
        private async void BtnMaintenanceDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The two-button DisplayAlert returns true only for "Yes"; "No" leaves everything
                // untouched.
                if (await DisplayAlert("Delete?", "Are you sure you want to delete this task?", "Yes", "No"))
                {
                    EntryLog updateLog = new EntryLog
                    {
                        ID = pEntry.ID,
                        mainType = pEntry.mainType,
                        subType = MaintenanceType.SelectedItem.ToString(),
                        Date = dpStartDate.Date,
                        StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                        EndTime = new DateTime(dpEndDate.Date.Year, dpEndDate.Date.Month, dpEndDate.Date.Day, tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),
                        LastModifiedAt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        Description = editorDescription.Text,
                        userid = (string)Xamarin.Forms.Application.Current.Properties["userid"],
                        LunchBreak = swLunchBreak.IsToggled,
                        UpdateStatus = 3,
                        deleted = true,
                        SyncStatus = pEntry.SyncStatus == 0 ? 2 : pEntry.SyncStatus
                    };
                    updateLog.ParentEntryId = updateLog.ID;

                    // Unlike the edit path, pEntry takes the deleted values before the store is
                    // asked.
                    pEntry = Mapper.Map<Entry, EntryLog>(pEntry, updateLog);
                    // A refused update keeps the page open.
                    if (!dsa.UpdateEntries(new List<Entry> { pEntry, updateLog }))
                    {
                        await DisplayAlert("Error", "The entry could not be deleted", "Ok");
                        return;
                    }

                    await DisplayAlert("Confirmation", "Entry Deleted", "Ok");
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string> { { "Screen", GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message } };
                Crashes.TrackError(ex, attributes);
                await DisplayAlert("", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// The lunch break switch is shown only for the "Normal Work" type.
        /// </summary>
        private void MaintenanceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if ("Normal Work" == MaintenanceType.SelectedItem.ToString())
                {
                    slLunchBreak.IsVisible = true;
                    // When editing, the stored lunch break is restored; a new task starts with the
                    // switch off.
                    swLunchBreak.IsToggled = pEntry != null ? pEntry.LunchBreak : false;
                }
                else
                {
                    // Hiding the switch also turns it off, so any other type is saved with
                    // LunchBreak false.
                    slLunchBreak.IsVisible = swLunchBreak.IsToggled = false;
                }
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string> { { "Screen", GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message } };
                // A null SelectedItem makes ToString throw here; it is only logged, and the switch
                // keeps its last state.
                Crashes.TrackError(ex, attributes);
            }
        }
    }
}
