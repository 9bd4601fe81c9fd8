/*
 * A Xamarin.Forms page that creates, edits or deletes one "Office" time entry for a given day,
 * reading date, time, type, lunch-break and description controls and writing the result through
 * the shared data source. The constructor picks the mode and, when editing, fills the controls
 * from the target entry. Time-picker changes move the end date so an end time at or before the
 * start time falls on the next day. Save and delete build an EntryLog, pass it with a matching
 * Entry to UpdateEntries, and leave the page only when that call succeeds. Each handler reports
 * caught exceptions to App Center with the page name, stack trace and message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorsaRen;
using Microsoft.AppCenter.Crashes;
using System.Collections.ObjectModel;
using BradaVio.MobileClasses;
using Entry = DorsaRen.Entry;

namespace BradaVio.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfficeEntry : ContentPage
    {
        /// <summary>
        /// Shared data store, read from the application's "DataSource" property; that key must be
        /// set before this page is built, or the dictionary lookup throws outside any try block.
        /// </summary>
        private DataSrcApp dsa;
        /// <summary>
        /// 0 creates a new entry and 1 edits pEntry; other values match no case in save, which then
        /// only re-sorts and leaves the page.
        /// </summary>
        private int eMode;
        /// <summary>
        /// The entry being edited or deleted; null while creating, until a successful save builds
        /// it.
        /// </summary>
        private Entry pEntry;
        /// <summary>
        /// Day whose Entries collection gets new entries and is re-sorted after each save.
        /// </summary>
        private Day _day;

        public OfficeEntry()
        {
            InitializeComponent();
            dsa = (DataSrcApp)Xamarin.Forms.Application.Current.Properties["DataSource"];
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the pickers exist before they are
        /// set here.
        /// </summary>
        public OfficeEntry(ref Day day, int Mode, Entry targetEntry = null) : this()
        {
            try
            {
                _day = day;
                // Both dates start on the day; editing then overwrites them from the entry.
                dpStartDate.Date = dpEndDate.Date = _day.Date;
                eMode = Mode;
                Title = eMode == 0 ? "New Office Activity" : "Editing Existing Task";
                pEntry = targetEntry;
                if (eMode == 1)
                {
                    FillEntryDataInFields();
                    btnOfficeDelete.IsVisible = true;
                }
            }
            catch (Exception e)
            {
                var data = new Dictionary<string, string> {
                {"Screen",this.GetType().FullName},
                {"Method", e.StackTrace},
                {"Error", e.Message},
                };
                Crashes.TrackError(e, data);
            }
        }

        /// <summary>
        /// Times are set before dates because each time change runs AdjustDate and may move the end
        /// date; setting the stored dates afterwards keeps the entry's real end date. Setting
        /// SelectedItem last fires the type handler, which reads pEntry.LunchBreak again.
        /// </summary>
        private void FillEntryDataInFields()
        {
            try
            {
                tpStartTime.Time = pEntry.StartTime.TimeOfDay;
                tpEndTime.Time = pEntry.EndTime.TimeOfDay;
                dpStartDate.Date = pEntry.StartTime.Date;
                dpEndDate.Date = pEntry.EndTime.Date;
                swLunchBreak.IsToggled = pEntry.LunchBreak;
                editorDescription.Text = pEntry.Description;
                OfficeType.SelectedItem = pEntry.subType;
            }
            catch (Exception e)
            {
                var data = new Dictionary<string, string> {
                {"Screen",this.GetType().FullName},
                {"Method", e.StackTrace},
                {"Error", e.Message},
                };
                Crashes.TrackError(e, data);
            }
        }

        /// <summary>
        /// Only TimeProperty changes act; other property notifications from the pickers, and
        /// date-picker edits, leave the end date alone.
        /// </summary>
        private void AdjustDate(string PropertyName)
        {
            try
            {
                if (PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    // An end time not later than the start time means the span crosses midnight:
                    // start 22:00 and end 06:00 give end date = start date + 1. Equal times also
                    // give the next day, so the span is 24 hours.
                    dpEndDate.Date = (tpEndTime.Time.CompareTo(tpStartTime.Time) <= 0) ? dpStartDate.Date.AddDays(1) : dpStartDate.Date;
                }
            }
            catch(Exception e)
            {
                var data = new Dictionary<string, string> {
                {"Screen",this.GetType().FullName},
                {"Method", e.StackTrace},
                {"Error", e.Message},
                };
                Crashes.TrackError(e, data);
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

        /// <summary>
        /// Validation runs outside the try block, so a missing type selection stops the save before
        /// any entry is built.
        /// </summary>
        private async void btnOfficeSave_Clicked(object sender, EventArgs e)
        {
            if (!VerifyFieldsValidity()) return;
            try
            {
                EntryLog log;
                switch (eMode)
                {
                    case 0:
                        #region Record the new log entry
                        // The ID is built from user id, start date and time, end date and time,
                        // with hours, minutes and seconds two digits each: 08:05:00 gives "080500".
                        log = new EntryLog()
                        {
                            ID = string.Format("{0}-Office-{1}{2:00}{3:00}{4:00}{5}{6:00}{7:00}{8:00}", Xamarin.Forms.Application.Current.Properties["userid"].ToString(), dpStartDate.Date.ToString("yyyyMMdd"), tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds, dpEndDate.Date.ToString("yyyyMMdd"), tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),
                            mainType = "Office",
                            subType = OfficeType.SelectedItem.ToString(),
                            Date = dpStartDate.Date,
                            StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                            EndTime = new DateTime(dpEndDate.Date.Year, dpEndDate.Date.Month, dpEndDate.Date.Day, tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),
                            wellID = "",
                            userid = (string)Xamarin.Forms.Application.Current.Properties["userid"],
                            LunchBreak = swLunchBreak.IsToggled,
                            LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Description = editorDescription.Text,
                            UpdateStatus = 1,
                            SyncStatus = 1
                        };
                        // The parent id is the entry's own id in every path of this page.
                        log.ParentEntryId = log.ID;

                        // The new Entry is built from the log before storing, so the store
                        // receives both it and the log in one list.
                        pEntry = new Entry();
                        pEntry = Mapper.Map<Entry, EntryLog>(pEntry, log);

                        // A false result is treated as an overlap with existing entries; the day
                        // is left unchanged and the page stays open for new times.
                        if (!dsa.UpdateEntries(new List<DorsaRen.Entry> { pEntry, log }))
                        {
                            await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                            return;
                        }
                        // Added only after the store accepts it, so a refused save never shows in
                        // the day's list.
                        _day.Entries.Add(pEntry);
                        #endregion
                        break;
                    case 1:
                        #region Record the new log entry
                        // The id, main type and parent job fields come from the existing entry, so
                        // an edit keeps the entry's identity even if its times change.
                        // UpdateStatus is 2 here against 1 for new entries, and a SyncStatus of 0
                        // becomes 2 while any other value is kept.
                        log = new EntryLog()
                        {
                            ID = pEntry.ID,
                            mainType = pEntry.mainType,
                            subType = OfficeType.SelectedItem.ToString(),
                            parentjobname = pEntry.parentjobname,
                            parentjobid = pEntry.parentjobid,
                            Date = dpStartDate.Date,
                            StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                            EndTime = new DateTime(dpEndDate.Date.Year, dpEndDate.Date.Month, dpEndDate.Date.Day, tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),
                            wellID = "",
                            userid = (string)Xamarin.Forms.Application.Current.Properties["userid"],
                            LunchBreak = swLunchBreak.IsToggled,
                            LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Description = editorDescription.Text,
                            UpdateStatus = 2,
                            SyncStatus = pEntry.SyncStatus == 0 ? 2 : pEntry.SyncStatus
                        };
                        log.ParentEntryId = log.ID;

                        // A fresh copy is stored, so a refused edit leaves pEntry as it was.
                        if (!dsa.UpdateEntries(new List<DorsaRen.Entry> { Mapper.Map(new Entry(), log), log }))
                        {
                            await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                            return;
                        }
                        // pEntry takes the new values only after the store has accepted them.
                        pEntry = Mapper.Map<Entry, EntryLog>(pEntry, log);
                        #endregion
                        break;
                }

                // Replaces the collection with one ordered by start time, so a new or moved entry
                // sits in time order.
                _day.Entries = new ObservableCollection<Entry>(_day.Entries.OrderBy(ent => ent.StartTime));
                await DisplayAlert("Confirmation", "Saved", "Ok");
                // The sync is awaited before leaving; an exception from it lands in the catch
                // below, which shows the message and keeps the page open.
                await dsa.SynchWithServer();
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                var data = new Dictionary<string, string> {
                {"Screen",this.GetType().FullName},
                {"Method", ex.StackTrace},
                {"Error", ex.Message},
                };
                Crashes.TrackError(ex, data);
                await DisplayAlert("", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Returns false when no office type is selected or when checking throws; the alert is
        /// started but not awaited, so the result returns at once.
        /// </summary>
        private bool VerifyFieldsValidity()
        {
            bool result = true;
            try
            {
                if (-1 == OfficeType.SelectedIndex)
                {
                    DisplayAlert("Error", "Please select a valid task type", "OK");
                    result = false;
                }
                return result;
            }
            catch (Exception e)
            {
                var data = new Dictionary<string, string> {
                {"Screen",this.GetType().FullName},
                {"Method", e.StackTrace},
                {"Error", e.Message},
                };
                Crashes.TrackError(e, data);
                return false;
            }
        }

        /// <summary>
        /// Deletion is written as an update: the log keeps the entry's id, carries deleted = true
        /// and UpdateStatus 3, and takes its other fields from the current controls.
        /// </summary>
        private async void BtnOfficeDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Cancelling the prompt returns before any state changes.
                if (!await DisplayAlert("Delete?", "Are you sure you want to delete this task?", "Yes", "No")) return;
                EntryLog log = new EntryLog()
                {
                    ID = pEntry.ID,
                    mainType = pEntry.mainType,
                    subType = OfficeType.SelectedItem.ToString(),
                    Date = dpStartDate.Date,
                    StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                    EndTime = new DateTime(dpEndDate.Date.Year, dpEndDate.Date.Month, dpEndDate.Date.Day, tpEndTime.Time.Hours, tpEndTime.Time.Minutes, tpEndTime.Time.Seconds),
                    LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    Description = editorDescription.Text,
                    userid = (string)Xamarin.Forms.Application.Current.Properties["userid"],
                    LunchBreak = swLunchBreak.IsToggled,
                    UpdateStatus = 3,
                    deleted = true,
                    SyncStatus = pEntry.SyncStatus == 0 ? 2 : pEntry.SyncStatus
                };
                log.ParentEntryId = log.ID;
                // Unlike the edit path, pEntry is mapped before the store call, so it already
                // holds the deleted values even when UpdateEntries returns false.
                pEntry = Mapper.Map<Entry, EntryLog>(pEntry, log);

                // A refused update keeps the page open.
                if (!dsa.UpdateEntries(new List<DorsaRen.Entry> { pEntry, log }))
                {
                    await DisplayAlert("Error", "The entry could not be deleted", "Ok");
                    return;
                }

                await DisplayAlert("Confirmation", "Entry Deleted", "Ok");
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                var data = new Dictionary<string, string> {
                {"Screen",this.GetType().FullName},
                {"Method", ex.StackTrace},
                {"Error", ex.Message},
                };
                Crashes.TrackError(ex, data);
                await DisplayAlert("", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Shows the lunch-break switch only for "Normal Work"; any other type hides it and forces
        /// it off, so a saved non-normal entry always has LunchBreak false.
        /// </summary>
        private void OfficeType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if ("Normal Work" == OfficeType.SelectedItem.ToString())
                {
                    slLunchBreak.IsVisible = true;
                    // Restores the stored choice when editing; a new entry starts with the switch
                    // off.
                    swLunchBreak.IsToggled = pEntry != null && pEntry.LunchBreak;
                }
                else
                {
                    slLunchBreak.IsVisible = swLunchBreak.IsToggled = false;
                }
            }
            catch (Exception ex)
            {
                var data = new Dictionary<string, string> {
                {"Screen",this.GetType().FullName},
                {"Method", ex.StackTrace},
                {"Error", ex.Message},
                };
                Crashes.TrackError(ex, data);
            }
        }
    }
}
