/*
 * Lets the user create, edit or soft-delete one field time entry of a day: mode 0 builds a new
 * entry and mode 1 edits the entry passed in. The constructor loads the jobs and, when editing,
 * copies the entry into the controls. That copying fires the picker handlers, which show or hide
 * the job, customer/well, lunch and subsistence controls by activity type and lock entries of
 * locked jobs. Save and delete build an EntryLog from the controls and pass it, with an Entry
 * copy, to the shared data source. The page closes only if the data source accepts them, and save
 * also re-sorts the day's entries and syncs with the server. The working methods catch their
 * exceptions and report them to App Center Crashes instead of rethrowing.
 */
using Microsoft.AppCenter.Crashes;
using DorsaRen;
using BradaVio.MobileClasses;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Entry = DorsaRen.Entry;

namespace BradaVio.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldEntry : ContentPage
    {
        /// <summary>
        /// Jobs from the data source, in the same order as the job picker's names; picks are mapped
        /// back by name and entries by id through this list, so a duplicated name resolves to its
        /// first job.
        /// </summary>
        List<Job> jobs;
        /// <summary>
        /// Data source shared through the application's Properties; jobs come from it, and entries
        /// are stored and synced through it.
        /// </summary>
        DataSrcApp dsa;
        /// <summary>
        /// 0 when creating and 1 when editing pEntry; only these two values have a branch in save.
        /// </summary>
        int eMode;
        /// <summary>
        /// In create mode this stays null until save builds the new entry; the type handler reads
        /// it to decide whether to restore stored toggles or clear them.
        /// </summary>
        Entry pEntry;//store existing Entry for future checks
        /// <summary>
        /// The day whose entry list gains new entries and is replaced by a sorted copy after each
        /// save.
        /// </summary>
        Day _day;
        /// <summary>
        /// Builds the controls and fetches the data source; the other constructor chains here, so
        /// dsa is set before GetJobs is called.
        /// </summary>
        public FieldEntry()
        {
            InitializeComponent();
            // There is no try here, so a missing "DataSource" key or a value of another type
            // throws out of the constructor.
            dsa = (DataSrcApp)Application.Current.Properties["DataSource"];
        }

        /// <summary>
        /// Mode 1 needs targetEntry, because its subtype is read at once; a null one ends setup in
        /// the catch below with the page half filled.
        /// </summary>
        public FieldEntry(ref Day day, Int32 Mode, Entry targetEntry = null)
            : this()
        {
            try
            {
                _day = day;
                // Both date pickers start on the day's date; AdjustDate and FillEntryDataInFields
                // may move them later.
                dpStartDate.Date = dpStopDate.Date = _day.Date;
                // The flag is true only in create mode; which jobs it selects is decided by the
                // data source.
                jobs = dsa.GetJobs(Mode == 0);
                eMode = Mode;

                this.Title = eMode == 0 ? "New Field Activity" : "Editing Existing Task";

                // The picker holds names only, so every later lookup of the chosen job goes back
                // through jobs by name.
                pJobNumber.ItemsSource = jobs.Select(x => x.Name).ToList();

                pEntry = targetEntry;
                if (eMode == 1)
                {
                    // The job of an existing entry cannot be changed; save reuses pEntry's stored
                    // job name and id for job types.
                    pJobNumber.IsEnabled = false;
                    btnFieldDelete.IsVisible = true;
                    // A leave entry may only switch among the three leave types, so the type
                    // picker gets just those; other entries keep the items the picker already has.
                    if (pEntry.subType == "Sick" || pEntry.subType == "Vacation" || pEntry.subType == "STAT")
                    {
                        List<string> ItemSource = new List<string>();
                        ItemSource.Add("Sick");
                        ItemSource.Add("Vacation");
                        ItemSource.Add("STAT");
                        FieldType.ItemsSource = ItemSource;
                    }
                    // Runs after the item list is narrowed, so the entry's subtype is among the
                    // picker's items when it is selected.
                    FillEntryDataInFields();
                }
            }
            catch (Exception e)
            {
                // The screen name, stack trace and message go to App Center as error properties;
                // the page stays open with whatever was set before the failure.
                Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Screen", this.GetType ().FullName },
                        { "Method", e.StackTrace },
                        { "Error", e.Message }
                };
                Crashes.TrackError(e, properties);
            }
        }

        /// <summary>
        /// Lays the form out for the chosen type. Leave types drop the customer/well and
        /// subsistence cells and the job and lunch controls. Unbillable drops the job and
        /// customer/well but keeps lunch and subsistence. Any other type shows the job and
        /// customer/well cells and hides lunch.
        /// </summary>
        private void FieldType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A cleared selection leaves SelectedItem null, so ToString throws and the change
                // only reaches the catch.
                string selectedString = FieldType.SelectedItem.ToString();
                switch (selectedString)
                {
                    case "Sick":
                    case "Vacation":
                    case "STAT":
                        // The switches are turned off as well as hidden, so a leave entry is saved
                        // with no lunch, subsistence or bonus unless values are set again
                        // afterwards.
                        swLunchBreak.IsToggled = slLunchBreak.IsVisible = false;
                        pJobNumber.IsVisible = SubDay.IsEnabled = SubNight.IsEnabled = BonusESPLayout.IsEnabled = BonusESPLayout.IsToggled = SubNight.IsToggled = SubDay.IsToggled = false;
                        // The cells are taken out of mainSection; the other branches put them back
                        // at fixed positions.
                        mainSection.Remove(entryCustomerWell);
                        mainSection.Remove(Subs);
                        break;

                    case "Unbillable":
                        pJobNumber.IsVisible = false;
                        SubDay.IsEnabled = SubNight.IsEnabled = BonusESPLayout.IsEnabled = true;
                        slLunchBreak.IsVisible = true;
                        // Editing keeps the stored lunch choice; a new entry starts without lunch.
                        swLunchBreak.IsToggled = pEntry != null ? pEntry.LunchBreak : false;
                        mainSection.Remove(entryCustomerWell);
                        // A leave type may have removed the subsistence cell: it goes back after
                        // the description, the customer/well cell being out.
                        if (!mainSection.Contains(Subs))
                        {
                            mainSection.Insert(5, Subs);
                        }
                        break;

                    default:
                        // Lunch is offered only for Unbillable, so job work is saved with
                        // LunchBreak false unless FillEntryDataInFields sets the stored value
                        // afterwards.
                        swLunchBreak.IsToggled = slLunchBreak.IsVisible = false;
                        pJobNumber.IsVisible = SubDay.IsEnabled = SubNight.IsEnabled =
                        BonusESPLayout.IsEnabled = true;
                        if (!mainSection.Contains(entryCustomerWell))
                        {
                            // The positions assume the section's other cells keep their order:
                            // with customer/well back at 2, Subs goes in at 6, one place later
                            // than the 5 used by the Unbillable branch.
                            mainSection.Insert(2, entryCustomerWell);
                        }
                        if (!mainSection.Contains(Subs))
                        {
                            mainSection.Insert(6, Subs);
                        }
                        // Switching back to a job type while editing restores the stored flags and
                        // well text; a new entry has its flags cleared instead.
                        if (pEntry != null)
                        {
                            SubDay.IsToggled = pEntry.DaySub;
                            SubNight.IsToggled = pEntry.NightSub;
                            BonusESPLayout.IsToggled = pEntry.ESPLayoutBonus;
                            // This replaces the client/well text that
                            // pJobNumber_SelectedIndexChanged built from the job, so the stored
                            // value wins when an entry is loaded.
                            entryCustomerWell.Text = pEntry.wellID;
                        }
                        else
                        {
                            BonusESPLayout.IsToggled =
                            SubDay.IsToggled = SubNight.IsToggled = false;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Screen", this.GetType ().FullName },
                        { "Method", ex.StackTrace },
                        { "Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Shows the chosen job's customer and well as client name, a backslash, then well ID:
        /// client "A" with well "7" gives A\7.
        /// </summary>
        private void pJobNumber_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var selectedJobName = pJobNumber.SelectedItem.ToString();
                // Find returns the first job with that name, or null, which throws on the next
                // line and ends in the catch.
                Job parentJob = jobs.Find(x => x.Name == selectedJobName);
                entryCustomerWell.Text = parentJob.ClientName + "\\" + parentJob.WellID;
                // A locked job freezes an edited entry: every input, save and delete are turned
                // off. A job whose id is "-1" is never locked this way.
                if (eMode == 1 && parentJob.Id != "-1" && parentJob.Locked)
                {
                    FieldType.IsEnabled = tpStartTime.IsEnabled = tpStopTime.IsEnabled = editorDescription.IsEnabled = SubDay.IsEnabled = SubNight.IsEnabled = BonusESPLayout.IsEnabled = btnFieldSave.IsEnabled = btnFieldDelete.IsEnabled = btnFieldDelete.IsVisible = false;
                }
                // In create mode each job pick hides and disables delete again.
                if (eMode == 0)
                    btnFieldDelete.IsEnabled = btnFieldDelete.IsVisible = false;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Screen", this.GetType ().FullName },
                        { "Method", ex.StackTrace },
                        { "Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Selects the picker item of pEntry's job by id. Setting SelectedItem raises
        /// pJobNumber_SelectedIndexChanged, which fills customer/well and applies the lock check.
        /// When no job has that id, the picker stays unselected.
        /// </summary>
        void SetJobName()
        {
            try
            {
                Job job = jobs.FirstOrDefault(c => c.Id == pEntry.parentjobid);
                if (job != null)
                    this.pJobNumber.SelectedItem = job.Name;
            }
            catch (Exception e)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Screen", this.GetType ().FullName },
                        { "Method", e.StackTrace },
                        { "Error", e.Message }
                };
                Crashes.TrackError(e, properties);
            }
        }

        /// <summary>
        /// Copies pEntry into the controls. The job and type go first, because their handlers reset
        /// other fields. The dates follow the times, because time changes can run AdjustDate, which
        /// would otherwise overwrite the stored stop date.
        /// </summary>
        void FillEntryDataInFields()
        {
            try
            {
                SetJobName();
                // Raises FieldType_SelectedIndexChanged, which lays out the cells and, for job
                // types, puts the stored wellID over the text built from the job.
                FieldType.SelectedItem = pEntry.subType;
                // A time change passed to the time pickers' property handlers runs AdjustDate and
                // rewrites dpStopDate; the explicit dates below come after, so the stored dates
                // stand.
                tpStartTime.Time = pEntry.StartTime.TimeOfDay;
                tpStopTime.Time = pEntry.EndTime.TimeOfDay;
                dpStartDate.Date = pEntry.StartTime.Date;
                dpStopDate.Date = pEntry.EndTime.Date;
                // These assignments restore stored values that the type handler may have cleared,
                // such as lunch and subsistence on a leave entry.
                swLunchBreak.IsToggled = pEntry.LunchBreak;
                this.editorDescription.Text = pEntry.Description;
                SubDay.IsToggled = pEntry.DaySub;
                SubNight.IsToggled = pEntry.NightSub;
                BonusESPLayout.IsToggled = pEntry.ESPLayoutBonus;
            }
            catch (Exception e)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Screen", this.GetType ().FullName },
                        { "Method", e.StackTrace },
                        { "Error", e.Message }
                };
                Crashes.TrackError(e, properties);
            }
        }

        /// <summary>
        /// PropertyChanged fires for every property of the picker; AdjustDate filters for Time.
        /// </summary>
        void tpStopTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AdjustDate(e.PropertyName);
        }

        /// <summary>
        /// Sets the stop date to the start date, or to the next day when the stop time is not after
        /// the start time. Start 22:00 and stop 06:00 put the stop one day after the start. Equal
        /// times also roll over, giving a 24-hour span. A change to the start date alone does not
        /// come through here.
        /// </summary>
        void AdjustDate(string PropertyName)
        {
            try
            {
                // Other properties, such as IsEnabled changes made by the handlers, are ignored.
                if (PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    dpStopDate.Date = (tpStopTime.Time.CompareTo(tpStartTime.Time) <= 0 ? dpStartDate.Date.AddDays(1) : dpStartDate.Date);
                }
            }
            catch (Exception e)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Screen", this.GetType ().FullName },
                        { "Method", e.StackTrace },
                        { "Error", e.Message }
                };
                Crashes.TrackError(e, properties);
            }
        }

        /// <summary>
        /// Same handling as the stop picker, so either time moving re-evaluates the rollover.
        /// </summary>
        void tpStartTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AdjustDate(e.PropertyName);
        }

        /// <summary>
        /// Validates, builds an EntryLog from the controls and hands the store an Entry copy and
        /// the log together. The page closes only after the store accepts them, the day's list is
        /// re-sorted and the server sync returns.
        /// </summary>
        private async void btnFieldSave_Clicked(object sender, EventArgs e)
        {
            try
            {

                if (VerifyFieldsValidity())
                {
                    EntryLog entryLog;
                    // Validation has already required a selected type, so SelectedItem is set
                    // here.
                    string selectedString = FieldType.SelectedItem.ToString();
                    switch (eMode)
                    {
                        case 0://Creating New Entry

                            // The ID is built from user, activity type, start date and time, and
                            // stop date and time, so two entries with the same user, type and
                            // times get the same ID. Hours, minutes and seconds take two digits
                            // each: 08:05:00 writes "080500".
                            entryLog = new EntryLog //create New Entry from User's Input
                            {
                                ID = string.Format("{0}-Field-{1}-{2}{3:00}{4:00}{5:00}{6}{7:00}{8:00}{9:00}",
                                Application.Current.Properties["userid"].ToString(),
                                selectedString,
                                dpStartDate.Date.ToString("yyyyMMdd"),
                                tpStartTime.Time.Hours,
                                tpStartTime.Time.Minutes,
                                tpStartTime.Time.Seconds,
                                dpStopDate.Date.ToString("yyyyMMdd"),
                                tpStopTime.Time.Hours,
                                tpStopTime.Time.Minutes,
                                tpStopTime.Time.Seconds),
                                mainType = "Field",
                                subType = selectedString,
                                parentjobname = selectedString == "Sick" || selectedString == "Vacation" || selectedString == "STAT" || selectedString == "Unbillable" ? "" : pJobNumber.SelectedItem.ToString(),
                                parentjobid = selectedString == "Sick" || selectedString == "Vacation" || selectedString == "STAT" || selectedString == "Unbillable" ? "-1" : jobs.Find(x => x.Name == pJobNumber.SelectedItem.ToString()).Id,
                                Date = dpStartDate.Date,
                                StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                                EndTime = new DateTime(dpStopDate.Date.Year, dpStopDate.Date.Month, dpStopDate.Date.Day, tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                                wellID = this.entryCustomerWell.Text,
                                userid = (string)Xamarin.Forms.Application.Current.Properties["userid"],
                                LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                Description = this.editorDescription.Text,
                                DaySub = SubDay.IsToggled,
                                NightSub = SubNight.IsToggled,
                                ESPLayoutBonus = BonusESPLayout.IsToggled,
                                LunchBreak = swLunchBreak.IsToggled,
                                UpdateStatus = 1,//For server syncing
                                SyncStatus = 1
                            };
                            entryLog.ParentEntryId = entryLog.ID;//Till now MainEntry's ParentEntryId is equal to the Id of its own (ID is new)

                            // pEntry now points to the new entry, a plain Entry filled from the
                            // log; the log itself goes to the store in the same call.
                            pEntry = new Entry();//Creating New Entry as it will be a new entry
                            pEntry = Mapper.Map<Entry, EntryLog>(pEntry, entryLog);//copy data from the newly created entry
                            var entries = new List<Entry>();
                            entries.Add(pEntry);
                            entries.Add(entryLog);
                            // A false result is taken as a time overlap: the page stays open and
                            // nothing joins the day's list.
                            if (!dsa.UpdateEntries(entries))
                            {
                                await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                                return;
                            }
                            // Only the Entry copy joins the day's list, not the EntryLog.
                            _day.Entries.Add(pEntry); //add it to the day's entries
                            break;
                        case 1: //Update Mode
                            // Keeps the ID, the main type and, for job types, the stored job,
                            // while leave and Unbillable get "" and "-1". SyncStatus 0 becomes 2
                            // and any other value stays: a synced entry at 0 goes to 2, one still
                            // at 1 stays 1.
                            BradaVio.MobileClasses.EntryLog dayLogEntry = new BradaVio.MobileClasses.EntryLog()
                            {
                                ID = this.pEntry.ID, //Not going to change it
                                mainType = pEntry.mainType,
                                subType = selectedString,
                                parentjobname = selectedString == "Sick" || selectedString == "Vacation" || selectedString == "STAT" || selectedString == "Unbillable" ? "" : pEntry.parentjobname,
                                parentjobid = selectedString == "Sick" || selectedString == "Vacation" || selectedString == "STAT" || selectedString == "Unbillable" ? "-1" : pEntry.parentjobid,
                                Date = dpStartDate.Date,
                                userid = (string)Xamarin.Forms.Application.Current.Properties["userid"],
                                StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                                EndTime = new DateTime(dpStopDate.Date.Year, dpStopDate.Date.Month, dpStopDate.Date.Day, tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                                wellID = this.entryCustomerWell.Text,
                                LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                Description = this.editorDescription.Text,
                                DaySub = SubDay.IsToggled,
                                NightSub = SubNight.IsToggled,
                                ESPLayoutBonus = BonusESPLayout.IsToggled,
                                LunchBreak = swLunchBreak.IsToggled,
                                UpdateStatus = 2,//For server syncing
                                SyncStatus = pEntry.SyncStatus == 0 ? 2 : pEntry.SyncStatus
                            };
                            dayLogEntry.ParentEntryId = dayLogEntry.ID;//Till now MainEntry's ParentEntryId is equal to the Id of its own (ID not changed)
                            var entrys = new List<Entry>();
                            // A fresh copy is stored, so a refused edit leaves pEntry as it was.
                            entrys.Add(Mapper.Map(new Entry(), dayLogEntry));
                            entrys.Add(dayLogEntry);
                            if (!dsa.UpdateEntries(entrys))
                            {
                                await DisplayAlert("Error", "Possible overlapping with previous entries, please adjust the start and end times", "Ok");
                                return;
                            }
                            // pEntry is refreshed from the log only after the store accepts the
                            // edit.
                            pEntry = Mapper.Map<Entry, BradaVio.MobileClasses.EntryLog>(pEntry, dayLogEntry);
                            break;
                    }
                    // A new collection replaces the day's entries, sorted by start time, so an
                    // edit that moves the times can move the entry in the list.
                    _day.Entries = new ObservableCollection<Entry>(_day.Entries.OrderBy(ent => ent.StartTime));
                    await DisplayAlert("Confirmation", "Saved", "Ok");

                    // The sync runs after the confirmation; if it throws, the catch shows the
                    // error and the page stays open although the entry is already stored.
                    await dsa.SynchWithServer();
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Screen", this.GetType ().FullName },
                        { "Method", ex.StackTrace },
                        { "Error", ex.Message }
                };
                Crashes.TrackError(ex, properties);
                await DisplayAlert("", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Checks in order: a type must be chosen; leave types pass at once; other types except
        /// Unbillable need a job; every non-leave type needs a description. DisplayAlert is not
        /// awaited, so false returns while the alert is still showing.
        /// </summary>
        private Boolean VerifyFieldsValidity()
        {
            try
            {
                // The null-conditional keeps an empty selection from throwing here; the index test
                // below reports it.
                string selectedString = FieldType.SelectedItem?.ToString();
                if (FieldType.SelectedIndex == -1)
                {
                    DisplayAlert("Error", "Please select a valid task type", "OK");
                    return false;
                }
                else if (selectedString == "Sick" || selectedString == "Vacation" || selectedString == "STAT")
                {
                    return true;
                }
                else if (pJobNumber.SelectedIndex == -1 && selectedString != "Unbillable")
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
                    return true;
            }
            catch (Exception e)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Screen", this.GetType ().FullName },
                        { "Method", e.StackTrace },
                        { "Error", e.Message }
                };
                Crashes.TrackError(e, properties);
                // Any error counts as invalid, so save stores nothing.
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the record from the current control values with the same ID, after the user
        /// confirms.
        /// </summary>
        private async void btnFieldDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Deleting is a soft delete: the record is rewritten with deleted set and
                // UpdateStatus 3, so it can still be synced as a removal; like an edit, a synced
                // entry (SyncStatus 0) is marked 2.
                if (await DisplayAlert("Delete?", "Are you sure you want to delete this task?", "Yes", "No"))
                {
                    string selectedString = FieldType.SelectedItem.ToString();
                    BradaVio.MobileClasses.EntryLog dayLogEntry = new BradaVio.MobileClasses.EntryLog()
                    {
                        ID = this.pEntry.ID, //Not going to change it
                        mainType = pEntry.mainType,
                        subType = selectedString,
                        parentjobname = selectedString == "Sick" || selectedString == "Vacation" || selectedString == "STAT" || selectedString == "Unbillable" ? "" : pEntry.parentjobname,
                        parentjobid = selectedString == "Sick" || selectedString == "Vacation" || selectedString == "STAT" || selectedString == "Unbillable" ? "-1" : pEntry.parentjobid,
                        Date = dpStartDate.Date,
                        StartTime = new DateTime(dpStartDate.Date.Year, dpStartDate.Date.Month, dpStartDate.Date.Day, tpStartTime.Time.Hours, tpStartTime.Time.Minutes, tpStartTime.Time.Seconds),
                        EndTime = new DateTime(dpStopDate.Date.Year, dpStopDate.Date.Month, dpStopDate.Date.Day, tpStopTime.Time.Hours, tpStopTime.Time.Minutes, tpStopTime.Time.Seconds),
                        wellID = this.entryCustomerWell.Text,
                        userid = (string)Xamarin.Forms.Application.Current.Properties["userid"],
                        LastModifiedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        Description = this.editorDescription.Text,
                        DaySub = SubDay.IsToggled,
                        LunchBreak = swLunchBreak.IsToggled,
                        NightSub = SubNight.IsToggled,
                        ESPLayoutBonus = BonusESPLayout.IsToggled,
                        UpdateStatus = 3,//For server syncing
                        deleted = true,
                        SyncStatus = pEntry.SyncStatus == 0 ? 2 : pEntry.SyncStatus
                    };
                    dayLogEntry.ParentEntryId = dayLogEntry.ID;
                    // pEntry takes the deleted values before the store is asked, so it carries
                    // them even if UpdateEntries refuses.
                    pEntry = Mapper.Map<Entry, BradaVio.MobileClasses.EntryLog>(pEntry, dayLogEntry);
                    var entries = new List<Entry>();
                    entries.Add(pEntry);
                    entries.Add(dayLogEntry);
                    // A refused update keeps the page open.
                    if (!dsa.UpdateEntries(entries))
                    {
                        await DisplayAlert("Error", "The entry could not be deleted", "Ok");
                        return;
                    }
                    // Unlike saving, deleting neither changes nor re-sorts the day's entries, and
                    // it does not call SynchWithServer.
                    await DisplayAlert("Confirmation", "Entry Deleted", "Ok");
                    await Navigation.PopAsync();
                }

            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Screen", this.GetType ().FullName },
                        { "Method", ex.StackTrace },
                        { "Error", ex.Message }
                };
                // Save and delete also show the error message to the user after reporting it.
                Crashes.TrackError(ex, properties);
                await DisplayAlert("", ex.Message, "Ok");
            }
        }
    }
}
