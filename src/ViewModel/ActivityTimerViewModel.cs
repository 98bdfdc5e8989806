/*
 * Drives an activity timer embedded in a CRM form. The constructor registers the instance for page
 * script and waits in the background until the host page is ready. It then checks for a licensing
 * solution and a valid license record before reading the form state. On create or update forms it
 * loads the timer settings for the entity type and starts a one-second DispatcherTimer; on
 * read-only forms it only shows the saved duration. The running flag and the elapsed minutes live
 * in form attributes reached through Utilities, so IsStarted and Duration read and write the form
 * itself rather than local fields.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading;
using ActivityTimerService.Model;
using System.Windows.Browser;
using System.Data.Services.Client;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using SilverlightCRMHelper.Model;
using System.Windows;
using SilverlightCRMHelper;
using System.Windows.Controls;

namespace ActivityTimerApp.ViewModel
{
    /// <summary>
    /// Marking the type scriptable lets page script call the ScriptableMember methods on the
    /// instance that the constructor registers.
    /// </summary>
    [ScriptableType]
    public class ActivityTimerViewModel : BaseViewModel
    {
        #region Properties
        private int _crmFormType = 0;
        /// <summary>
        /// Set to 70 just before the seconds-rollover save in the CalucaltedTimeSpan setter; mySave
        /// puts it back to 0 whenever it writes a duration.
        /// </summary>
        private int AutoSaveMode = 0;
        public int hours = 0;
        public int min = 0;
        public int sec = 0;
        public int days = 0;
        /// <summary>
        /// Set only by StartTimer. Until then the Duration setter ignores writes and mySave does
        /// nothing, so startup cannot overwrite the duration already on the form.
        /// </summary>
        private bool _loadCompleted = false;
        private OrganizationServiceClient _service;

        /// <summary>
        /// The SOAP client is created on first access and reused by every later license query.
        /// </summary>
        public OrganizationServiceClient Service
        {
            get
            {
                if (_service == null)
                {
                    _service = SilverlightUtility.GetSoapService();
                } 
                return _service;
            }
            set { _service = value; }
        }
        private ATContext DataContext;
        private DispatcherTimer _timer;

        private TimeSpan _timeSpan;
        private lantebex_activitytimersettings _setting;
        
        private DataServiceCollection<lantebex_activitytimersettings> activitySettings;
        private DataServiceCollection<lantebex_licensing> licens;
        private bool _isWarning;
        private bool _showBusyIndicator;

        public int totalmin = 0;

        /// <summary>
        /// Becomes true once the host document reports ready; the background wait loop polls it and
        /// mySave requires it.
        /// </summary>
        private bool isLoaded;

        public int Hours;
        public int minutes;

        public bool IsWarning
        {
            get { return _isWarning; }

            set { _isWarning = value; }
        }

        public bool ShowBusyIndicator
        {
            get { return _showBusyIndicator; }

            set
            {
                _showBusyIndicator = value;
                NotifyPropertyChanged("ShowBusyIndicator");
            }
        }

        /// <summary>
        /// The running state is stored inverted in the form's stop-flag attribute. A missing value,
        /// or any exception while reading or casting it, reads as stopped.
        /// </summary>
        public bool IsStarted
        {
            get 
            {
                try
                {
                    return Utilities.GetAttributeValue("lantebex_isstop") != null? !(bool)Utilities.GetAttributeValue("lantebex_isstop"):false;
                }
                catch (Exception)
                {
                    return false;
                }
                
            }
            set
            {
                Utilities.SetAttributeValue("lantebex_isstop", !value);
                NotifyPropertyChanged("IsStarted");
            }
        }


        /// <summary>
        /// Incidents keep the minutes in a custom duration attribute and all other entities in
        /// actualdurationminutes. A null value reads as 0, and any other value is parsed from its
        /// string form.
        /// </summary>
        public int Duration
        {
            get
            {
                if (Utilities.EntityName == "incident")
                {
                    return Utilities.GetAttributeValue("lantebex_duration") != null ? Convert.ToInt32(Utilities.GetAttributeValue("lantebex_duration").ToString()) : 0;
                }
                else
                    return Utilities.GetAttributeValue("actualdurationminutes") != null ? Convert.ToInt32(Utilities.GetAttributeValue("actualdurationminutes").ToString()) : 0;
            }
            set
            {
                // Writes are dropped silently until StartTimer has run, so early bindings or saves
                // cannot change the form value.
                if (_loadCompleted)
                {
                    if (Utilities.EntityName == "incident")
                    {
                        Utilities.SetAttributeValue("lantebex_duration", value);
                    }
                    else
                    {
                        Utilities.SetAttributeValue("actualdurationminutes", value);
                    }
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        public DataServiceCollection<lantebex_licensing> Licens
        {
            get { return licens; }
            set
            {
                licens = value;
            }
        }

        public DataServiceCollection<lantebex_activitytimersettings> ActivitySettings
        {
            get { return activitySettings; }
            set
            {
                activitySettings = value;
            }
        }

        public int CrmFormType
        {
            get
            {
                return _crmFormType;
            }
            set
            {
                _crmFormType = value;
                NotifyPropertyChanged("CrmFormType");
            }
        }

        public lantebex_activitytimersettings Setting
        {
            get { return _setting; }
            set { _setting = value; }
        }

        /// <summary>
        /// The elapsed time shown by the control; timer_Tick advances it one second at a time.
        /// </summary>
        public TimeSpan CalucaltedTimeSpan
        {
            get
            {
                return _timeSpan;
            }
            set
            {
                _timeSpan = value;
                // This fires whenever the seconds component is zero. For example, ticking from
                // 00:04:59 to 00:05:00 calls mySave, which writes 5 to Duration if the timer is
                // running. Setting the span from whole minutes also lands here.
                if (value.Seconds == 0)
                {
                    AutoSaveMode = 70;
                    mySave();
                }

                NotifyPropertyChanged("CalucaltedTimeSpan");
            }
        }

        /// <summary>
        /// Each access builds a new command that wraps the matching operation.
        /// </summary>
        public ICommand Start
        {
            get { return new BaseCommand(new Action(StartOperation), null); }
        }

        public ICommand Stop
        {
            get { return new BaseCommand(new Action(StopOperation), null); }
        }

        public ICommand Reset
        {
            get { return new BaseCommand(new Action(ResetOperation), null); }
        }

        #endregion

        #region Constructor
        public ActivityTimerViewModel()
        {
            IsWarning = true;
            // The busy indicator stays on until the license check passes.
            ShowBusyIndicator = true;
            try
            {
                // Page script reaches this instance under the name interactionObject.
                HtmlPage.RegisterScriptableObject("interactionObject", this);
                // If the page is already ready, the wait loop in bgWaitLoad_DoWork exits at once.
                isLoaded = HtmlPage.Document.IsReady;
                Thread.Sleep(300);
                BackgroundWorker bgWaitLoad = new BackgroundWorker();
                bgWaitLoad.DoWork += new DoWorkEventHandler(bgWaitLoad_DoWork);
                bgWaitLoad.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWaitLoad_RunWorkerCompleted);
                // DoWork polls on a worker thread. Completion is raised back on the UI thread,
                // where the license query chain begins.
                bgWaitLoad.RunWorkerAsync();
            }
            catch (Exception exp)
            {
                // Any setup exception is only shown to the user, and the license check is then
                // never started.
                MessageBox.Show("Exception " + exp.Message);
            }
        }
        /// <summary>
        /// Final step of the license chain. Only the first returned record is checked, and its
        /// validity flag must be present, non-null and true before LoadCompleted runs.
        /// </summary>
        private void LicensingCallback(ObservableCollection<Entity> licensingRecords)
        {
            if (licensingRecords.Count > 0)
            {
                Entity solutionEntity = licensingRecords[0];
                if (solutionEntity.Attributes.ContainsKey("lantebex_isvalid") && solutionEntity["lantebex_isvalid"] != null && (bool)solutionEntity["lantebex_isvalid"])
                {
                    ShowBusyIndicator = false;
                    LoadCompleted();
                }
                else
                {
                    MessageBox.Show("Please Purchase License from LANTEBEX");
                    // When the license is invalid, the busy indicator stays up and the page is
                    // asked to hide the control.
                    ShowBusyIndicator = true;
                    hideControlForChrome();
                }
                
            }
            else
            {
                MessageBox.Show("Enter License key");
                hideControlForChrome();
            }
        }

        private void Licens_LoadCompleted(object sender, LoadCompletedEventArgs e)
        {
        }
        #endregion

        #region Method

        /// <summary>
        /// First of three chained asynchronous steps: find the solution, then the license record in
        /// LicensingSolutionCallBack, then validate it in LicensingCallback.
        /// </summary>
        private void IsLicensingExists()
        {
            QueryExpression Query = new QueryExpression
            {
                ColumnSet = new ColumnSet { AllColumns = true },
                EntityName = "solution",
                Criteria = new FilterExpression
                {
                    Conditions = new ObservableCollection<ConditionExpression>
                {
                    new ConditionExpression
                    {
                        AttributeName = "uniquename",
                        Operator = ConditionOperator.Equal, 
                        Values = new ObservableCollection<object>
                        {
                            "Licensing"
                        }
                    }
                }
                }
            };

            CrmHelper.RetrieveMultiple(Service, Query, LicensingSolutionCallBack);
        }

        /// <summary>
        /// If the solution is not installed, the chain stops here and the control is hidden.
        /// </summary>
        private void LicensingSolutionCallBack(ObservableCollection<Entity> solutionRecords)
        {
            if (solutionRecords.Count > 0)
            {
                QueryExpression Query = new QueryExpression
                {
                    ColumnSet = new ColumnSet { AllColumns = true },
                    EntityName = "lantebex_licensing",
                    Criteria = new FilterExpression
                    {
                        Conditions = new ObservableCollection<ConditionExpression>
                {
                    new ConditionExpression
                    {
                        AttributeName = "lantebex_name",
                        Operator = ConditionOperator.Equal, 
                        Values = new ObservableCollection<object>
                        {
                            "ActivityTimer"
                        }
                    }
                }
                    }
                };

                CrmHelper.RetrieveMultiple(Service, Query, LicensingCallback);
            }
            else
            {
                MessageBox.Show("Please Deploy the Licensing Managed solution in CRM");
                hideControlForChrome();
            }
        }

        private void hideControlForChrome()
        {
            // Calls a script function named HideControl that the host page provides.
            System.Windows.Browser.HtmlPage.Window.Invoke("HideControl");
        }

        private void bgWaitLoad_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsLicensingExists();
        }

        private void bgWaitLoad_DoWork(object sender, DoWorkEventArgs e)
        {
            // Polls every 100 ms. The readiness check is marshalled to the UI thread through the
            // Dispatcher because HtmlPage can only be used there. BeginInvoke does not wait, so
            // the loop may sleep extra rounds before it sees the change.
            while (!isLoaded)
            {
                Thread.Sleep(100);
                this.Dispatcher.BeginInvoke(() => { isLoaded = HtmlPage.Document.IsReady; });
            }
        }

        private void LoadCompleted()
        {
            /// Get the Form type from Incident or Activity
            /// Create = 1, Update = 2, ReadOnly = 3
            CrmFormType = Utilities.FormState;
            ShowBusyIndicator = false;

            /// Get the Service End point Url that has been configured for the AcivityTimer web component 
            string serviceUrl = Utilities.ServiceUrl;
            // Builds the CRM OData endpoint from the configured server base URL; the settings
            // query in GetSettings runs against it.
            DataContext = new ATContext(new Uri(serviceUrl + "/XRMServices/2011/OrganizationData.svc"));
            // Lets entities load even when the server returns attributes that the client-side
            // types do not declare.
            DataContext.IgnoreMissingProperties = true;

                /// Create Form / Update Form Gets the get setting information and starts Timer based on the custom setting schema
                if (Utilities.FormState == 1 || Utilities.FormState == 2)
                {
                    GetSettings(Utilities.EntityName);
                }
                /// Read Only Form: the timer is stopped and shows the saved duration
                else
                {
                    // Read-only forms show the stored minutes while stopped. Because IsStarted is
                    // false, the setter's mySave call writes nothing back.
                    IsStarted = false;
                    CalucaltedTimeSpan = TimeSpan.FromMinutes(Duration);
                }

        }

        /// <summary>
        /// Get the setting records based on the activity entity name
        /// </summary>
        /// <param name="entityname"></param>
        public void GetSettings(String entityname)
        {
            // Settings for service appointments are stored under the label Service Activity. The
            // match uses Contains, so one settings record that lists several types serves each of
            // them.
            if (entityname == "serviceappointment")
                entityname = "Service Activity";

            ActivitySettings = new DataServiceCollection<lantebex_activitytimersettings>();
            ActivitySettings.LoadAsync(from settings in DataContext.lantebex_activitytimersettingsSet
                                       where settings.lantebex_activitytype.Contains(entityname)
                                       select settings);
            ActivitySettings.LoadCompleted += new EventHandler<LoadCompletedEventArgs>(ActivitySettings_LoadCompleted);
        }

        /// <summary>
        /// Only the first loaded settings record is used; the query gives no ordering among several
        /// matches.
        /// </summary>
        private void ActivitySettings_LoadCompleted(object sender, LoadCompletedEventArgs e)
        {
            /// Take the first settings record returned for the activity type
            Setting = activitySettings.FirstOrDefault();
            if (Setting != null)
            {
                StartTimer(Setting);
            }
            /// If no settings have been configured hide the ActivityTimer in the activity form
            else
            {
                IsStarted = false;
                MessageBox.Show("Please Configure the Settings.");
                hideControlForChrome();
            }
        }

        /// <summary>
        /// Start Timer based on the Setting record
        /// </summary>
        /// <param name="Setting"></param>
        public void StartTimer(lantebex_activitytimersettings Setting)
        {
            // Turning on both flags makes the Duration setter and mySave active from here on.
            isLoaded = true;
            _loadCompleted = true;
            // The timer is created only once, so repeated calls never add a second tick handler.
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromSeconds(1);
                _timer.Tick += new EventHandler(timer_Tick);
                _timer.Start();
            }
            // An empty id means the record has not been saved yet. New records start from the
            // fixed clock value if one is set; saved records resume from their stored Duration.
            if (Utilities.EntityId == Guid.Empty)
            {
                /// If Auto start is selected activity timer will be filled
                if (Setting.lantebex_AutoTimer == true)
                {
                    IsStarted = true;
                }
                else
                    IsStarted = false;

                if (Setting.lantebex_FixedClock != null)
                {
                    // For example, a fixed clock of 15 gives 00:15:00. Its seconds component is
                    // zero, so the setter calls mySave at once.
                    CalucaltedTimeSpan = TimeSpan.FromMinutes((double)Setting.lantebex_FixedClock.Value);
                }
            }
            else
            {
                // The timer runs on a saved record only when auto-start is on and the form showed
                // it stopped. In every other case, including auto-start with the flag already
                // running, it is left stopped.
                if (Setting.lantebex_AutoTimer == true && IsStarted == false)
                {
                    IsStarted = true;
                    CalucaltedTimeSpan = TimeSpan.FromMinutes(Duration);
               }
                else
                {
                    IsStarted = false;
                    CalucaltedTimeSpan = TimeSpan.FromMinutes(Duration);
                }
            }
        }

        /// <summary>
        /// Adds a second to the CalucaltedTimeSpan while the timer runs
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // The DispatcherTimer ticks every second regardless; elapsed time grows only while the
            // form flag says running, so stopping pauses rather than ends the timer.
            if (IsStarted)
                CalucaltedTimeSpan = CalucaltedTimeSpan.Add(TimeSpan.FromSeconds(1));
        }

        public void StopOperation()
        {
            // When notes are enabled and the form is not a create form, stopping is deferred. A
            // notes dialog opens, and the stop happens only if NoteWindowReturnValue later
            // receives true.
            if ((Setting != null && Setting.lantebex_Notes != null && (bool)Setting.lantebex_Notes ) && (Utilities.FormState != 1))
            {
                // TotalMinutes is passed as a fraction, so 90 seconds is sent as 1.5.
                HtmlPage.Window.Invoke("openStdDlg", string.Format("{0}/WebResources/mtcat_AddNotes.html?id={1}&typename={2}&data={3}", Utilities.ServiceUrl, Utilities.EntityId,Utilities.EntityName,this.CalucaltedTimeSpan.TotalMinutes), HtmlPage.Window, 500, 400, true, true);
            }
            else
            {
                IsStarted = false;
                // The cast truncates, so 5 minutes 59 seconds is stored as 5.
                this.Duration = (int)CalucaltedTimeSpan.TotalMinutes;
            }
        }

        void Service_CreateCompleted(object sender, CreateCompletedEventArgs e)
        {

        }

        public void StartOperation()
        {
            IsStarted = true;
        }

        /// <summary>
        /// Reset sets the CalucaltedTimeSpan back to zero and stops the timer
        /// </summary>
        public void ResetOperation()
        {
            // A zero span has zero seconds, so the setter calls mySave while the timer may still
            // be running, which writes 0 to Duration before the timer stops.
            CalucaltedTimeSpan = new TimeSpan(0, 0, 0);
            IsStarted = false;
        }

        /// <summary>
        /// Called from the form script; writes the elapsed minutes to the duration field while the timer runs
        /// </summary>
        [ScriptableMember]
        public void mySave()
        {
            // All three gates must hold: settings loaded, the timer running and the page ready.
            // Otherwise the call does nothing.
            if (_loadCompleted && IsStarted && isLoaded)
            {
                Duration = (int)CalucaltedTimeSpan.TotalMinutes;

                if (AutoSaveMode == 70)
                {
                    AutoSaveMode = 0;
                }
                else
                {
                    AutoSaveMode = 0;
                }
            }
        }

        [ScriptableMember]
        public void NoteWindowReturnValue(bool returnValue)
        {
            // A false result leaves the timer running and the duration unchanged.
            if (returnValue)
            {
                this.IsStarted = false;
                this.Duration = (int)this.CalucaltedTimeSpan.TotalMinutes;
            }
        }

        /// <summary>
        /// Method called from CRM on change of Duration
        /// </summary>
        [ScriptableMember]
        public void OnDurationChanged()
        {
            // Resyncs the display from the field. Whole minutes give zero seconds, so mySave runs
            // with the previous running state before the timer is switched on.
            CalucaltedTimeSpan = TimeSpan.FromMinutes(Duration);
            IsStarted = true;
        }


        public void onComplete(IAsyncResult result)
        {
            // Completes an asynchronous save of DataContext on the UI thread through the
            // Dispatcher.
            this.Dispatcher.BeginInvoke(() =>
            {

                try
                {
                    DataContext.EndSaveChanges(result);
                }
                catch
                {

                }

            });
        }

        #endregion


    }
}
