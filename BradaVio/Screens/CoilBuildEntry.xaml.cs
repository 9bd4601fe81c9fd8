/*
 * Provides the page for creating, editing and deleting "Coil Build" time entries within a day. The
 * constructor loads jobs from the shared data source and, in edit mode, fills the controls from
 * the target entry. Picker handlers show or hide the job fields according to the activity type.
 * The time pickers keep the stop date consistent with the times. Save and delete build an EntryLog
 * from the controls and pass it, together with an Entry produced from it by Mapper.Map, to
 * UpdateEntries in one call; failures are reported to App Center Crashes.
 */
using Microsoft.AppCenter.Crashes;
using BradaVio.MobileClasses;
using DorsaRen;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Entry = DorsaRen.Entry;

namespace BradaVio.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoilBuildEntry : ContentPage
    {
        /// <summary>
        /// Jobs loaded once in the constructor; the job picker lists their names, and names are
        /// matched back to Job objects by Name.
        /// </summary>
        private List<Job> jobs;
        private DataSrcApp dsa;
        /// <summary>
        /// 0 builds a new entry, 1 edits pEntry; the save, delete-visibility and lock logic all
        /// branch on this value.
        /// </summary>
        private int eMode;

        private Entry pEntry;
        /// <summary>
        /// The day whose Entries collection gets new entries and is re-sorted after a successful
        /// save.
        /// </summary>
        private Day _day;
        public CoilBuildEntry()
        {
            InitializeComponent();
            // Casts the "DataSource" application property, so that property must hold a DataSrcApp
            // before this page is created.
            dsa = (DataSrcApp)Application.Current.Properties["DataSource"];
        }
        public CoilBuildEntry(ref Day day, int Mode, Entry targetEntry = null) : this()
        {
            try
            {
                _day = day;
                // Both dates start on the day's date; in edit mode FillEntryDataInFields
                // overwrites them with the entry's own dates.
                dpStartDate.Date = dpStopDate.Date = _day.Date;
                // The boolean passed to GetJobs is true only when a new entry is being created.
                jobs = dsa.GetJobs(Mode == 0 ? true : false);
                eMode = Mode;
                Title = eMode == 0 ? "New Coil Activity" : "Editing Existing Task";
                pJobNumber.ItemsSource = jobs.Select(x => x.Name).ToList();
                pEntry = targetEntry;
                // Edit mode locks the job choice, because saving an edit reuses pEntry's job name
                // and id rather than the picker.
                if (1 == eMode)
                {
                    pJobNumber.IsEnabled = false;

                    btnFieldDelete.IsVisible = true;
                    // An entry already of a leave type may only switch among the three leave
                    // types.
                    if (pEntry.subType == "Sick" || pEntry.subType == "Vacation" || pEntry.subType == "STAT")
                    {
                        CoilType.ItemsSource = new List<string>() { "Sick", "Vacation", "STAT" };
                    }
                    FillEntryDataInFields();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported to App Center with the page type, stack trace and
                // message; the page stays open with whatever was set before the failure.
                var properties = new Dictionary<string, string>
                {
                 { "Screen", this.GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
            }
        }
        void SetJobName()
        {
            // If pEntry's parentjobid matches no loaded job, the picker stays unselected.
            var jobFound = jobs.FirstOrDefault(c => c.Id == pEntry.parentjobid);
            if (jobFound != null)
            {
                pJobNumber.SelectedItem = jobFound.Name;
            }
        }
        //Needs to be Filled  when user opens Existing Entries
        void FillEntryDataInFields()
        {
            try
            {
                // The job is selected before the coil type. The job handler writes client and well
                // into entryCustomerWell, and the coil-type handler then replaces that text with
                // pEntry's stored wellID.
                SetJobName();
                CoilType.SelectedItem = pEntry.subType;
                tpStartTime.Time = pEntry.StartTime.TimeOfDay;
                tpStopTime.Time = pEntry.EndTime.TimeOfDay;
                dpStartDate.Date = pEntry.StartTime.Date;
                dpStopDate.Date = pEntry.EndTime.Date; ;
                editorDescription.Text = pEntry.Description;
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                 { "Screen", this.GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
            }
        }
        //delete entry
        async void BtnFieldDelete_Clicked(object sender, System.EventArgs e)
        {
            // Asked before the try, so choosing "No" leaves without building anything.
            bool answer = await DisplayAlert("Delete?", "Are you sure you want to delete this task?", "Yes", "No");
            try
            {
                if (!answer) return;
                // The subtype is taken from the picker, not from pEntry, so a type changed on
                // screen decides whether the job fields are blanked.
                var subType = CoilType.SelectedItem.ToString();

                // Leave types and "Unbillable" clear the job name and set the job id to "-1"; the
                // times are rebuilt from the date and time pickers.
                var entryLog = new EntryLog()
                {
                    ID = pEntry.ID,
                    mainType = pEntry.mainType,
                    subType = subType,
                    parentjobname = subType=="Sick" || subType=="Vacation" || subType=="STAT" || subType=="Unbillable"? "" : pEntry.parentjobname,
                    parentjobid =  subType == "Sick" || subType == "Vacation" || subType == "STAT" || subType == "Unbillable" ? "-1" : pEntry.parentjobid,
                    Date = dpStartDate.Date,
                    StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                    EndTime = new DateTime(dpStopDate.Date.Year, dpStopDate.Date.Month, dpStopDate.Date.Day, tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                    wellID = entryCustomerWell.Text,
                    userid = (string)Application.Current.Properties["userid"],
                    LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    Description = editorDescription.Text,
                    UpdateStatus = 3,
                    deleted=true,
                };
                // Deletion uses status 3 for both UpdateStatus and SyncStatus, and the log points
                // to the entry it belongs to through ParentEntryId.
                entryLog.SyncStatus = 3;
                entryLog.ParentEntryId = entryLog.ID;
                // pEntry is replaced by the result of the Mapper.Map call, so the deleted state
                // goes into the same UpdateEntries call as the log.
                pEntry = Mapper.Map<Entry, EntryLog>(pEntry, entryLog);
                // A false result shows an error and keeps the page open; on success the page is
                // popped.
                if (!dsa.UpdateEntries(new List<Entry>() { pEntry, entryLog }))
                {
                    await DisplayAlert("Error", "The entry could not be deleted", "Ok");
                    return;
                }
                await DisplayAlert("Confirmation", "Entry Deleted", "Ok");
                await this.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                 { "Screen", this.GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
                await DisplayAlert("", ex.Message, "Ok");
            }

        }
        /// <summary>
        /// Hides the job picker and removes the well field for leave and "Unbillable" types. Any
        /// other type restores them.
        /// </summary>
        private void CoilType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                var subType = CoilType.SelectedItem.ToString();
                if (subType == "Sick" || subType == "Vacation" || subType == "STAT" || subType=="Unbillable")
                {
                    pJobNumber.IsVisible = false;
                    // Removing the field drops it from the layout rather than hiding it, so it
                    // must be re-inserted later.
                    mainSection.Remove(entryCustomerWell);
                }
                else
                {
                    pJobNumber.IsVisible = true;
                    // The check prevents a duplicate insert when the user switches between several
                    // non-leave types. Index 2 puts the field back in its layout slot.
                    if (!mainSection.Contains(entryCustomerWell))
                    {
                        mainSection.Insert(2, entryCustomerWell);
                    }
                    if(pEntry!=null)
                    {
                        // In edit mode the stored well text wins over the client and well that the
                        // job handler derived.
                        entryCustomerWell.Text = pEntry.wellID;
                    }
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                 { "Screen", this.GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
            }

        }
        private void pJobNumber_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Throws if nothing is selected; the catch only reports it.
                string selectedJobName = pJobNumber.SelectedItem.ToString();
                var result = jobs.Find(x => x.Name == selectedJobName);
                // Shows the client and well joined by a backslash, e.g. ClientName "A" and WellID
                // "7" give "A\7".
                entryCustomerWell.Text = result.ClientName + "\\" + result.WellID;
                // Editing an entry whose job is locked and not the "-1" placeholder disables every
                // editable control and hides delete, leaving the page read-only.
                if (eMode == 1 && result.Id != "-1" && result.Locked)
                {
                    CoilType.IsEnabled = tpStartTime.IsEnabled = tpStopTime.IsEnabled = editorDescription.IsEnabled = btnFieldSave.IsEnabled = btnFieldDelete.IsEnabled = btnFieldDelete.IsVisible = false;

                }
                // New entries have nothing to delete, so the button stays hidden whichever job is
                // chosen.
                if (eMode == 0)
                {
                    btnFieldDelete.IsEnabled = btnFieldDelete.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                 { "Screen", this.GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
            }

        }

        private void tpStartTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AdjustDate(e.PropertyName);
        }

        private void tpStopTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AdjustDate(e.PropertyName);
        }
        /// <summary>
        /// Reacts only to changes of the Time property. Other property notifications from the
        /// pickers are ignored.
        /// </summary>
        private void AdjustDate(string PropertyName)
        {
            if (PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                // A stop time at or before the start time moves the stop date to the next day.
                // Start 22:00 and stop 06:00 end the next morning, and equal times such as 08:00
                // and 08:00 span 24 hours.
                dpStopDate.Date = tpStopTime.Time.CompareTo(tpStartTime.Time) <= 0 ? dpStartDate.Date.AddDays(1) : dpStartDate.Date;
            }
        }
        async void btnFieldSave_Clicked(object sender, System.EventArgs e)
        {
            // Validation runs outside the try; an invalid form shows its own alert and nothing is
            // saved.
            if (!VerifyFieldsValidity()) return;
            try
            {
                EntryLog log;
                var subType = CoilType.SelectedItem.ToString();

                switch (eMode)
                {
                    case 0:
                        // The id joins user id, mainType, subtype, start and stop; each start and
                        // stop is a yyyyMMdd date and a zero-padded time, so 7:05:00 becomes
                        // "070500".
                        log = new EntryLog()
                        {
                            ID = string.Format("{0}-Coil Build-{1}-{2}{3:00}{4:00}{5:00}{6}{7:00}{8:00}{9:00}",
                            Application.Current.Properties["userid"].ToString(), CoilType.SelectedItem.ToString(),
                            dpStartDate.Date.ToString("yyyyMMdd"), tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds,
                            dpStopDate.Date.ToString("yyyyMMdd"),tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                            mainType = "Coil Build",
                            subType = subType,
                            parentjobname = subType == "Sick" || subType == "Vacation" || subType == "STAT" || subType== "Unbillable" ? "" : pJobNumber.SelectedItem.ToString(),
                          
                            parentjobid = subType == "Sick" || subType == "Vacation" || subType == "STAT" || subType == "Unbillable" ?
                               "-1" : jobs.Find(x => x.Name == pJobNumber.SelectedItem.ToString()).Id,
                            Date = dpStartDate.Date,
                            StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                            EndTime = new DateTime(dpStopDate.Date.Year, dpStopDate.Date.Month, dpStopDate.Date.Day, tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                            wellID = entryCustomerWell.Text,
                            userid = (string)Application.Current.Properties["userid"],
                            LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Description = editorDescription.Text,
                            UpdateStatus = 1,
                            SyncStatus = 1,
                        };
                        // A new entry is its own parent, so ParentEntryId equals ID.
                        log.ParentEntryId = log.ID;
                        pEntry = new Entry();
                        pEntry = Mapper.Map(pEntry, log);
                        // A false result is shown as a possible overlap; the new entry is then not
                        // added to the day.
                        if (dsa.UpdateEntries(new List<Entry>() { pEntry, log }) == false)
                        {
                            await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                            return;
                        }
                        _day.Entries.Add(pEntry);
                        break;
                    case 1:
                        // Edits keep pEntry's ID and, for non-leave types, its job, since the job
                        // picker is disabled in edit mode.
                        log = new EntryLog()
                        {
                            ID = pEntry.ID,
                            mainType = "Coil Build",
                            subType = subType,
                            parentjobname = subType == "Sick" || subType == "Vacation" || subType == "STAT" || subType == "Unbillable" ? "" : pEntry.parentjobname,
                            parentjobid = subType == "Sick" || subType == "Vacation" || subType == "STAT" || subType == "Unbillable" ? "-1" : pEntry.parentjobid,
                            Date = dpStartDate.Date,
                            StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                            EndTime = new DateTime(dpStopDate.Date.Year, dpStopDate.Date.Month, dpStopDate.Date.Day, tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                            wellID = entryCustomerWell.Text,
                            userid = (string)Application.Current.Properties["userid"],
                            LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Description = editorDescription.Text,
                            UpdateStatus = 2,
                            SyncStatus = pEntry.SyncStatus != 1 ? 2 : pEntry.SyncStatus,
                        };
                        log.ParentEntryId = log.ID;
                        // A fresh copy is stored, so a refused edit leaves pEntry as it was.
                        if (dsa.UpdateEntries(new List<Entry>() { Mapper.Map(new Entry(), log), log }) == false)
                        {
                            await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                            return;
                        }
                        // pEntry is changed only after the store accepted the edit.
                        pEntry = Mapper.Map(pEntry, log);
                        break;
                }
                // Replaces the day's collection with a new one ordered by StartTime, so added or
                // moved entries appear in time order.
                _day.Entries = new ObservableCollection<Entry>(_day.Entries.OrderBy(ent => ent.StartTime));
                await DisplayAlert("Confirmation", "Saved", "Ok");
                // Syncing starts after the confirmation is dismissed and is awaited before the
                // page is popped.
                await dsa.SynchWithServer();
                await this.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                 { "Screen", this.GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
                await DisplayAlert("", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Checks the controls in order and shows one alert for the first problem found. Returns
        /// false on any exception.
        /// </summary>
        private bool VerifyFieldsValidity()
        {
            try
            {
                if (-1 == CoilType.SelectedIndex) { DisplayAlert("Error", "Please select a valid coil type", "OK"); return false; }
                var subType = CoilType.SelectedItem.ToString();
                // Leave types need neither a job nor a description.
                if (subType == "Sick" || subType == "Vacation" || subType == "STAT") return true;
                // "Unbillable" may omit the job but, like job types, still needs a non-empty
                // description.
                if (-1 == pJobNumber.SelectedIndex && subType != "Unbillable") { DisplayAlert("Error", "Please select a valid Job Number", "OK"); return false; }
                if (string.IsNullOrEmpty(editorDescription.Text)) { DisplayAlert("Error", "Please enter valid description", "OK"); return false; }
                return true;
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                 { "Screen", this.GetType().FullName }, { "Method", ex.StackTrace }, { "Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
                return false;
            }
        }
    }
}
