/*
 * Backs a page that creates, edits or soft-deletes a pump jack time entry for one day. The
 * two-argument constructor loads jobs from the data source held in the application properties and,
 * in edit mode, copies the target entry into the form. The type picker then shows or hides the
 * job, customer/well, sub-type and lunch-break controls, and changes to either time picker
 * recompute the stop date. Save and delete build an EntryLog from the controls, hand it and its
 * entry to the data source, and close the page on success; a save also reorders the Day's entries.
 * Most methods catch their own exceptions and report them to App Center instead of throwing.
 */
using Microsoft.AppCenter.Crashes;
using DorsaRen;
using BradaVio.MobileClasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Entry = DorsaRen.Entry;

namespace BradaVio.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PmpJackEntry : ContentPage
    {
        /// <summary>
        /// Jobs whose names fill the job picker in list order; lookups go by Name, and List.Find
        /// returns the first match, so duplicate names resolve to the earliest job.
        /// </summary>
        private List<Job> jobs;
        /// <summary>
        /// The cast throws if the "DataSource" property is missing or holds another type, and the
        /// parameterless constructor has no catch around it.
        /// </summary>
        private DataSrcApp dsa;
        /// <summary>
        /// 0 for a new entry, 1 for an edit; it sets the title, whether the job picker and delete
        /// button are usable, and which save branch runs.
        /// </summary>
        private int eMode;
        /// <summary>
        /// The entry being edited, or null for a new entry until a save creates one; handlers check
        /// for null before reading its values.
        /// </summary>
        private Entry pEntry;
        /// <summary>
        /// The Day passed by reference; a save adds new entries to its Entries and then replaces
        /// that collection with a sorted copy.
        /// </summary>
        private Day _day;

        /// <summary>
        /// Runs first for the two-argument constructor through this(), so controls and the data
        /// source exist before its body uses them.
        /// </summary>
        public PmpJackEntry()
        {
            InitializeComponent();
            dsa = (DataSrcApp)Application.Current.Properties["DataSource"];
        }

        /// <summary>
        /// Mode 0 creates a new entry and Mode 1 edits targetEntry, which must not be null in Mode
        /// 1. Any failure here is only reported to App Center, so the page can still open with
        /// fields left empty.
        /// </summary>
        public PmpJackEntry(ref Day day, int Mode, Entry targetEntry = null) : this()
        {
            try
            {
                _day = day;
                // Both date pickers start on the day's date, so a new entry stays on one day until
                // the time pickers move the stop date.
                dpStartDate.Date = dpStopDate.Date = _day.Date;
                // Passes true for a new entry and false for an edit.
                jobs = dsa.GetJobs(Mode == 0);
                eMode = Mode;
                Title = (eMode == 0 ? "New Pump Jack Activity" : "Editing Existing Activity");
                pJobNumber.ItemsSource = jobs.Select(x => x.Name).ToList();
                pEntry = targetEntry;
                // Only edit mode locks the job choice and shows delete; a new entry keeps the
                // defaults set in XAML.
                if (eMode == 1)
                {
                    pJobNumber.IsEnabled = false;
                    btnFieldDelete.IsVisible = true;
                    // For a leave entry the type list narrows to the three leave types, so an edit
                    // cannot turn it into a work type.
                    if (pEntry.subType == "Sick" || pEntry.subType == "Vacation" || pEntry.subType == "STAT")
                    {
                        FieldType.ItemsSource = new List<string> { "Sick", "Vacation", "STAT" };
                    }
                    // Runs after the pickers have their lists, since setting SelectedItem only
                    // selects a value already present in a picker's ItemsSource.
                    FillEntryDataInFields();
                }
            }
            catch (Exception e)
            {
                // App Center receives the page's type name, the stack trace under "Method" and the
                // message.
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", e.StackTrace },
                    { "Error", e.Message}
                };
                Crashes.TrackError(e, properties);
            }
        }

        private void FieldType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A null selection throws here and ends in the catch, leaving the layout as it
                // was.
                switch (FieldType.SelectedItem.ToString())
                {
                    case "Sick":
                    case "Vacation":
                    case "STAT":
                        // Leave types clear and disable every sub and bonus toggle, hide and
                        // switch off lunch break, hide the job picker, and take the customer/well
                        // and sub-type cells out of the section.
                        slLunchBreak.IsVisible = swLunchBreak.IsToggled = SubNight.IsToggled = SubDay.IsToggled = BonusESPLayout.IsEnabled = BonusESPLayout.IsToggled = SubDay.IsEnabled = SubNight.IsEnabled = pJobNumber.IsVisible = false;
                        mainSection.Remove(entryCustomerWell);
                        mainSection.Remove(Subs);
                        break;

                    case "Unbillable":
                        pJobNumber.IsVisible = false;
                        SubNight.IsEnabled = SubDay.IsEnabled = BonusESPLayout.IsEnabled = true;
                        slLunchBreak.IsVisible = true;
                        // Lunch break comes back as stored on the edited entry, or off for a new
                        // one.
                        swLunchBreak.IsToggled = pEntry != null ? pEntry.LunchBreak : false;
                        mainSection.Remove(entryCustomerWell);
                        // A leave type may have removed the sub-type cell: it goes back after the
                        // description, the customer/well cell being out.
                        if (!mainSection.Contains(Subs))
                        {
                            mainSection.Insert(5, Subs);
                        }
                        break;

                    default:
                        slLunchBreak.IsVisible = swLunchBreak.IsToggled = false;
                        // Work types show the job picker and enable the sub and bonus toggles, but
                        // hide lunch break and switch it off.
                        pJobNumber.IsVisible = SubNight.IsEnabled = SubDay.IsEnabled = BonusESPLayout.IsEnabled = true;
                        if (!mainSection.Contains(entryCustomerWell))
                        {
                            // The customer/well cell is inserted before Subs because inserting it
                            // shifts later cells by one, so the 6 used for Subs already counts it;
                            // Unbillable, which leaves it out, uses 5.
                            mainSection.Insert(2, entryCustomerWell);
                        }
                        if (!mainSection.Contains(Subs))
                        {
                            mainSection.Insert(6, Subs);
                        }
                        // Returning from a leave type restores the stored toggles, and the stored
                        // wellID replaces the text the job picker wrote.
                        if (pEntry != null)
                        {
                            SubDay.IsToggled = pEntry.DaySub;
                            SubNight.IsToggled = pEntry.NightSub;
                            BonusESPLayout.IsToggled = pEntry.ESPLayoutBonus;
                            entryCustomerWell.Text = pEntry.wellID;
                        }
                        else
                        {
                            // A new entry starts with every sub and bonus toggle off.
                            SubDay.IsToggled = SubNight.IsToggled = BonusESPLayout.IsToggled = false;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", ex.StackTrace },
                    { "Error", ex.Message}
                };
                Crashes.TrackError(ex, properties);
            }
        }

        private void pJobNumber_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A null selection throws here and is caught.
                string selectedJobName = pJobNumber.SelectedItem.ToString();
                // Find returns null when no job has this name, so the next line throws and the
                // catch reports it.
                Job selectedJob = jobs.Find(x => x.Name == selectedJobName);
                // Customer/well text is ClientName, a backslash, then WellID: client "A" and well
                // "7" give "A\7".
                entryCustomerWell.Text = selectedJob.ClientName + @"\" + selectedJob.WellID;
                // When editing an entry whose job is locked (and not Id "-1"), save, delete and
                // every input listed are disabled and delete is hidden, leaving the page
                // read-only.
                if (eMode == 1 && selectedJob.Id != "-1" && selectedJob.Locked)
                {
                    btnFieldSave.IsEnabled = btnFieldDelete.IsEnabled = btnFieldDelete.IsVisible = BonusESPLayout.IsEnabled = SubNight.IsEnabled = SubDay.IsEnabled = editorDescription.IsEnabled = tpStopTime.IsEnabled = tpStartTime.IsEnabled = FieldType.IsEnabled = false;
                }
                if (eMode == 0)
                {
                    // A new entry never offers delete, even if something made the button visible.
                    btnFieldDelete.IsVisible = btnFieldDelete.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", ex.StackTrace },
                    { "Error", ex.Message}
                };
                Crashes.TrackError(ex, properties);
            }
        }

        private void SetJobName()
        {
            try
            {
                // Matches the entry's parentjobid against job Ids; with no match, such as "-1" on
                // leave entries when no job has that Id, the picker stays unselected.
                Job j = jobs.FirstOrDefault(c => c.Id == pEntry.parentjobid);
                if (j != null)
                {
                    // Selecting the name fires pJobNumber_SelectedIndexChanged, which fills
                    // customer/well and may lock the form.
                    pJobNumber.SelectedItem = j.Name;
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", ex.StackTrace },
                    { "Error", ex.Message}
                };
                Crashes.TrackError(ex, properties);
            }
        }

        private void FillEntryDataInFields()
        {
            try
            {
                // The job goes first and the type second, so the type handler's stored wellID
                // overwrites the customer/well text the job handler wrote.
                SetJobName();
                FieldType.SelectedItem = pEntry.subType;
                // Setting the times fires AdjustDate, which recomputes the stop date; the dates
                // are set after the times so the stored dates win.
                tpStartTime.Time = pEntry.StartTime.TimeOfDay;
                tpStopTime.Time = pEntry.EndTime.TimeOfDay;
                dpStartDate.Date = pEntry.StartTime.Date;
                dpStopDate.Date = pEntry.EndTime.Date;
                swLunchBreak.IsToggled = pEntry.LunchBreak;
                editorDescription.Text = pEntry.Description;
                // Set again after the type handler, which clears these for leave types, so the
                // stored values end up on screen.
                SubDay.IsToggled = pEntry.DaySub;
                SubNight.IsToggled = pEntry.NightSub;
                BonusESPLayout.IsToggled = pEntry.ESPLayoutBonus;
            }
            catch (Exception e)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", e.StackTrace },
                    { "Error", e.Message}
                };
                Crashes.TrackError(e, properties);
            }
        }

        private void tpStopTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every property change is passed on; AdjustDate ignores all but Time.
            AdjustDate(e.PropertyName);
        }

        private void AdjustDate(string PropertyName)
        {
            try
            {
                if (PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    // A stop time at or before the start time means the work runs past midnight:
                    // start 22:00 and stop 06:00 give the start date plus one day, and equal times
                    // count as a full day. Start 08:00 and stop 16:00 keep the start date.
                    dpStopDate.Date = tpStopTime.Time.CompareTo(tpStartTime.Time) <= 0 ? dpStartDate.Date.AddDays(1) : dpStartDate.Date;
                }
            }
            catch (Exception e)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", e.StackTrace },
                    { "Error", e.Message}
                };
                Crashes.TrackError(e, properties);
            }
        }

        private void tpStartTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AdjustDate(e.PropertyName);
        }

        private async void btnFieldSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The validator has already shown its own alert.
                if (!VerifyFieldsValidity())
                {
                    return;
                }
                // A null selection cannot reach here, since the validator rejects index -1.
                string fieldType = FieldType.SelectedItem.ToString();
                EntryLog entryLog;
                switch (eMode)
                {
                    case 0:
                        // The new ID joins user, type, start date and time, and stop date and
                        // time. Hours, minutes and seconds take two digits each, so 1:15:0 gives
                        // "011500" and 11:5:0 gives "110500".
                        entryLog = new EntryLog
                        {
                            ID = string.Format("{0}-Pump Jack-{1}-{2}{3:00}{4:00}{5:00}{6}{7:00}{8:00}{9:00}", Application.Current.Properties["userid"].ToString(), fieldType, dpStartDate.Date.ToString("yyyyMMdd"), tpStartTime.Time.Hours,
                            tpStartTime.Time.Minutes, tpStartTime.Time.Seconds, dpStopDate.Date.ToString("yyyyMMdd"), tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                            mainType = "Pump Jack",
                            subType = fieldType,
                            parentjobname = (fieldType != "Sick" && fieldType != "Vacation" && fieldType != "STAT" && fieldType != "Unbillable") ? pJobNumber.SelectedItem.ToString() : "",
                            parentjobid = (fieldType != "Sick" && fieldType != "Vacation" && fieldType != "STAT" && fieldType != "Unbillable") ? jobs.Find(x => x.Name == pJobNumber.SelectedItem.ToString()).Id : "-1",
                            Date = dpStartDate.Date,
                            StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                            EndTime = new DateTime(dpStopDate.Date.Year, dpStopDate.Date.Month, dpStopDate.Date.Day, tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                            wellID = entryCustomerWell.Text,
                            userid = (string)Application.Current.Properties["userid"],
                            LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Description = editorDescription.Text,
                            DaySub = SubDay.IsToggled,
                            NightSub = SubNight.IsToggled,
                            ESPLayoutBonus = BonusESPLayout.IsToggled,
                            LunchBreak = swLunchBreak.IsToggled,
                            UpdateStatus = 1,
                            SyncStatus = 1
                        };
                        // A new entry is its own parent.
                        entryLog.ParentEntryId = entryLog.ID;
                        pEntry = new Entry();
                        // The result of mapping entryLog onto a fresh Entry becomes pEntry, and
                        // both records go to the data source together.
                        pEntry = Mapper.Map<Entry, EntryLog>(pEntry, entryLog);
                        // A false result is read as a time overlap; the page stays open and
                        // nothing is added to the Day.
                        if (!dsa.UpdateEntries(new List<Entry> { pEntry, entryLog }))
                        {
                            await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                            return;
                        }
                        // Only new entries are added here.
                        _day.Entries.Add(pEntry);
                        break;
                    case 1:
                        // An edit keeps the stored ID, main type, job name and job id (the job
                        // picker is disabled), sets UpdateStatus 2, and turns SyncStatus 0 into 2
                        // while keeping any other value, so 1 stays 1.
                        entryLog = new EntryLog
                        {
                            ID = pEntry.ID,
                            mainType = pEntry.mainType,
                            subType = fieldType,
                            parentjobname = (fieldType != "Sick" && fieldType != "Vacation" && fieldType != "STAT" && fieldType != "Unbillable") ? pEntry.parentjobname : "",
                            parentjobid = (fieldType != "Sick" && fieldType != "Vacation" && fieldType != "STAT" && fieldType != "Unbillable") ? pEntry.parentjobid : "-1",
                            Date = dpStartDate.Date,
                            userid = (string)Application.Current.Properties["userid"],
                            StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                            EndTime = new DateTime(dpStopDate.Date.Year, dpStopDate.Date.Month, dpStopDate.Date.Day, tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                            wellID = entryCustomerWell.Text,
                            LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Description = editorDescription.Text,
                            DaySub = SubDay.IsToggled,
                            NightSub = SubNight.IsToggled,
                            ESPLayoutBonus = BonusESPLayout.IsToggled,
                            LunchBreak = swLunchBreak.IsToggled,
                            UpdateStatus = 2,
                            SyncStatus = (pEntry.SyncStatus == 0 ? 2 : pEntry.SyncStatus)
                        };
                        entryLog.ParentEntryId = entryLog.ID;
                        // A fresh copy is stored, so a refused edit leaves pEntry as it was.
                        if (!dsa.UpdateEntries(new List<Entry> { Mapper.Map(new Entry(), entryLog), entryLog }))
                        {
                            await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                            return;
                        }
                        // Only after the data source accepts the edit is entryLog mapped onto
                        // pEntry.
                        pEntry = Mapper.Map<Entry, EntryLog>(pEntry, entryLog);
                        break;
                }
                // Entries becomes a new collection sorted by StartTime, so a new 07:00 entry lands
                // before an existing 09:00 one.
                _day.Entries = new System.Collections.ObjectModel.ObservableCollection<Entry>(_day.Entries.OrderBy(ent => ent.StartTime));
                await DisplayAlert("Confirmation", "Saved", "Ok");
                // Sync runs after the local save and before the page closes; if it throws, the
                // catch keeps the page open though the entry is already stored.
                await dsa.SynchWithServer();
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", ex.StackTrace },
                    { "Error", ex.Message}
                };
                Crashes.TrackError(ex, properties);
                // Unlike the other handlers, save failures are also shown to the user.
                await DisplayAlert("", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Requires a type; leave types pass at once; other types need a job unless Unbillable,
        /// then a non-empty description. The alerts are not awaited, so false returns while the
        /// alert is still showing.
        /// </summary>
        private bool VerifyFieldsValidity()
        {
            try
            {
                // The null-conditional keeps a missing selection from throwing before the index
                // check below.
                string fieldType = FieldType.SelectedItem?.ToString();
                if (-1 == FieldType.SelectedIndex)
                {
                    DisplayAlert("Error", "Please select a valid task type", "OK");
                    return false;
                }
                else if (fieldType == "Sick" || fieldType == "Vacation" || fieldType == "STAT")
                {
                    return true;
                }
                else if (-1 == pJobNumber.SelectedIndex && fieldType != "Unbillable")
                {
                    DisplayAlert("Error", "Please select a valid Job Number", "OK");
                    return false;
                }
                else if (string.IsNullOrEmpty(editorDescription.Text))
                {
                    DisplayAlert("Error", "Please enter valid description", "OK");
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", e.StackTrace },
                    { "Error", e.Message}
                };
                Crashes.TrackError(e, properties);
                // Any exception counts as an invalid form, so save stops.
                return false;
            }
        }

        private async void btnFieldDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Deleting is a soft delete: a log record with deleted set and UpdateStatus 3 is
                // written; like an edit, a synced entry (SyncStatus 0) is marked 2.
                if (!await DisplayAlert("Delete?", "Are you sure you want to delete this task?", "Yes", "No"))
                {
                    return;
                }

                // A null type selection throws here and the catch shows the message.
                string fieldType = FieldType.SelectedItem.ToString();
                // Holds the same values a save would build from the form, plus the delete markers.
                EntryLog entryLog = new EntryLog
                {
                    ID = pEntry.ID,
                    mainType = pEntry.mainType,
                    subType = fieldType,
                    parentjobname = (fieldType != "Sick" && fieldType != "Vacation" && fieldType != "STAT" && fieldType != "Unbillable") ? pEntry.parentjobname : "",
                    parentjobid = (fieldType != "Sick" && fieldType != "Vacation" && fieldType != "STAT" && fieldType != "Unbillable") ? pEntry.parentjobid : "-1",
                    Date = dpStartDate.Date,
                    StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                    EndTime = new DateTime(dpStopDate.Date.Year, dpStopDate.Date.Month, dpStopDate.Date.Day, tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                    wellID = entryCustomerWell.Text,
                    userid = (string)Application.Current.Properties["userid"],
                    LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    Description = editorDescription.Text,
                    DaySub = SubDay.IsToggled,
                    LunchBreak = swLunchBreak.IsToggled,
                    NightSub = SubNight.IsToggled,
                    ESPLayoutBonus = BonusESPLayout.IsToggled,
                    UpdateStatus = 3,
                    deleted = true,
                    SyncStatus = pEntry.SyncStatus == 0 ? 2 : pEntry.SyncStatus
                };
                entryLog.ParentEntryId = entryLog.ID;
                // The result of mapping entryLog onto pEntry is stored as pEntry before the data
                // source is called.
                pEntry = Mapper.Map<Entry, EntryLog>(pEntry, entryLog);
                // A refused update keeps the page open.
                if (!dsa.UpdateEntries(new List<Entry> { pEntry, entryLog }))
                {
                    await DisplayAlert("Error", "The entry could not be deleted", "Ok");
                    return;
                }
                // Unlike a save, the Day's entries are left as they are here.
                await DisplayAlert("Confirmation", "Entry Deleted", "Ok");
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Screen", GetType().FullName },
                    { "Method", ex.StackTrace },
                    { "Error", ex.Message}
                };
                Crashes.TrackError(ex, properties);
                await DisplayAlert("", ex.Message, "Ok");
            }
        }
    }
}
