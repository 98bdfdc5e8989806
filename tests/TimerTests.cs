/*
 * Drives the timer view model behind a licensed page. Each test starts the host from a page file
 * changed for that case, then gets the view model through Host.BehindLicence. The first group of
 * tests checks how settings, form type and saved duration decide whether the timer runs and what
 * it shows. The rest check how ticks, button clicks and page callbacks write the minutes back to
 * form attributes. Settings are edited through the Settings helper before start-up, so the view
 * model loads the changed values.
 */
using System;
using System.Collections.Generic;
using ActivityTimerApp.ViewModel;
using Crm;
using Xunit;

namespace ActivityTimerApp.Tests
{
    public class TimerTests
    {
        /// <summary>
        /// Returns the first record of the settings record set; the default page file must hold at
        /// least one.
        /// </summary>
        private static Dictionary<string, object> Settings(PageFile file)
        {
            return file.Organization.Records["lantebex_activitytimersettings"][0];
        }

        [Theory]
        [InlineData(true, 5, true, 5)]
        [InlineData(false, null, false, 0)]
        public void NewServiceAppointmentTakesItsSettingsFixedClock(bool autoTimer, int? fixedClock, bool started, int minutes)
        {
            // A new record (empty id, form type 1) starts from the settings' fixed clock and runs
            // only when auto timer is on. A null fixed clock gives zero minutes.
            FormPage page = Host.Start(file =>
            {
                file.Form.TypeName = "serviceappointment";
                file.Form.Id = "";
                file.Form.FormType = 1;
                Settings(file)["lantebex_activitytype"] = "Service Activity";
                Settings(file)["lantebex_autotimer"] = autoTimer;
                Settings(file)["lantebex_fixedclock"] = fixedClock;
            });
            ActivityTimerViewModel viewModel = Host.BehindLicence(page);

            Assert.Equal("Service Activity", viewModel.Setting.lantebex_activitytype);
            Assert.Equal(started, viewModel.IsStarted);
            Assert.Equal(TimeSpan.FromMinutes(minutes), viewModel.CalucaltedTimeSpan);
        }

        [Theory]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        [InlineData(false, true, false)]
        public void ExistingRecordTakesItsSavedDurationAndStartsWhenStoppedOnAutoTimer(bool autoTimer, bool wasStopped, bool started)
        {
            // Only auto timer combined with a stopped record restarts it, which turns
            // lantebex_isstop to false. In every case the default saved duration of 25 minutes is
            // loaded.
            FormPage page = Host.Start(file =>
            {
                Settings(file)["lantebex_autotimer"] = autoTimer;
                file.Form.Attributes["lantebex_isstop"] = wasStopped;
            });
            ActivityTimerViewModel viewModel = Host.BehindLicence(page);

            Assert.Equal(!started, page.File.Form.Attributes["lantebex_isstop"]);
            Assert.Equal(TimeSpan.FromMinutes(25), viewModel.CalucaltedTimeSpan);
        }

        [Fact]
        public void WithoutSettingsForTheTypeItStopsAndHides()
        {
            // The default settings have no entry for letter, so the view model posts the configure
            // message, stays stopped and hides the control.
            FormPage page = Host.Start(file => file.Form.TypeName = "letter");
            ActivityTimerViewModel viewModel = Host.BehindLicence(page);

            Assert.Contains("Please Configure the Settings.", page.Messages);
            Assert.False(viewModel.IsStarted);
            Assert.True(page.ControlHidden);
        }

        [Fact]
        public void ReadOnlyFormShowsTheSavedDurationStopped()
        {
            FormPage page = Host.Start(file =>
            {
                // Form type 3 loads no settings and does not start even with lantebex_isstop
                // false, but it still shows the saved 25 minutes.
                file.Form.FormType = 3;
                file.Form.Attributes["lantebex_isstop"] = false;
            });
            ActivityTimerViewModel viewModel = Host.BehindLicence(page);

            Assert.Null(viewModel.Setting);
            Assert.False(viewModel.IsStarted);
            Assert.Equal(TimeSpan.FromMinutes(25), viewModel.CalucaltedTimeSpan);
        }

        [Theory]
        [InlineData("task", "actualdurationminutes")]
        [InlineData("incident", "lantebex_duration")]
        public void CountsWhileStartedAndWritesEachWholeMinute(string typeName, string durationField)
        {
            FormPage page = Host.Start(file =>
            {
                file.Form.TypeName = typeName;
                // Removing actualdurationminutes means the incident case can only read and write
                // lantebex_duration.
                file.Form.Attributes.Remove("actualdurationminutes");
                file.Form.Attributes[durationField] = 25;
                Settings(file)["lantebex_activitytype"] = typeName;
            });
            ActivityTimerViewModel viewModel = Host.BehindLicence(page);
            // Starting one second short of 26 minutes lets the next ticks cross a whole minute.
            // Minutes rolls from 25 to 26, and the duration field must then hold 26.
            viewModel.CalucaltedTimeSpan = new TimeSpan(0, 25, 59);

            Assert.True(page.Pump(() => viewModel.CalucaltedTimeSpan.Minutes == 26));
            Assert.Equal(26, page.File.Form.Attributes[durationField]);

            page.File.Form.Attributes["lantebex_isstop"] = true;
            // The condition never holds, so this simply lets 1.5 seconds pass. The span staying at
            // 26 minutes shows that the form's lantebex_isstop flag stops the counting.
            page.Dispatcher.Pump(() => false, TimeSpan.FromSeconds(1.5));
            Assert.Equal(TimeSpan.FromMinutes(26), viewModel.CalucaltedTimeSpan);
        }

        [Fact]
        public void StartStopAndResetButtons()
        {
            FormPage page = Host.Start(file => { });
            ActivityTimerViewModel viewModel = Host.BehindLicence(page);
            Dictionary<string, object> attributes = page.File.Form.Attributes;
            // A span of 30:30 is saved as 30 on Stop, so the seconds are dropped.
            viewModel.CalucaltedTimeSpan = new TimeSpan(0, 30, 30);

            Host.Click("Stop");
            Assert.Equal(true, attributes["lantebex_isstop"]);
            Assert.Equal(30, attributes["actualdurationminutes"]);
            Host.Click("Start");
            Assert.Equal(false, attributes["lantebex_isstop"]);
            // Reset both stops the timer and zeroes the span.
            Host.Click("Reset");
            Assert.Equal(true, attributes["lantebex_isstop"]);
            Assert.Equal(TimeSpan.Zero, viewModel.CalucaltedTimeSpan);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StopWithNotesOpensTheNotesDialogWhoseAnswerStops(bool returnValue)
        {
            FormPage page = Host.Start(file => Settings(file)["lantebex_notes"] = true);
            ActivityTimerViewModel viewModel = Host.BehindLicence(page);
            viewModel.CalucaltedTimeSpan = new TimeSpan(0, 30, 30);

            // With notes enabled, Stop opens the notes web resource instead of stopping. The URL
            // carries the lowercase record id, the type name and the elapsed 30:30 written as 30.5
            // minutes.
            Host.Click("Stop");
            Assert.Equal(new[] { "http://crmserver:5555/contoso/WebResources/mtcat_AddNotes.html?id=6e2b8f5a-3c1d-4e7f-9a0b-1c2d3e4f5a6b&typename=task&data=30.5" }, page.Dialogs);
            Assert.True(viewModel.IsStarted);

            // The dialog's answer comes back through the interactionObject callback. True stops
            // and saves 30 minutes; false keeps running and leaves the saved 25.
            page.Call("interactionObject", "NoteWindowReturnValue", returnValue);
            Assert.Equal(!returnValue, viewModel.IsStarted);
            Assert.Equal(returnValue ? 30 : 25, page.File.Form.Attributes["actualdurationminutes"]);
        }

        [Fact]
        public void FormCallbacksSaveTheMinutesWhileRunningAndTakeAChangedDuration()
        {
            FormPage page = Host.Start(file => { });
            ActivityTimerViewModel viewModel = Host.BehindLicence(page);
            Dictionary<string, object> attributes = page.File.Form.Attributes;
            viewModel.CalucaltedTimeSpan = new TimeSpan(0, 40, 30);

            // mySave writes the running minutes only while lantebex_isstop is false. When stopped
            // the saved 25 stays; when running, 40:30 is saved as 40.
            attributes["lantebex_isstop"] = true;
            page.Call("interactionObject", "mySave");
            Assert.Equal(25, attributes["actualdurationminutes"]);
            attributes["lantebex_isstop"] = false;
            page.Call("interactionObject", "mySave");
            Assert.Equal(40, attributes["actualdurationminutes"]);

            attributes["actualdurationminutes"] = 50;
            attributes["lantebex_isstop"] = true;
            // OnDurationChanged loads the edited 50 minutes and leaves the timer started, even
            // though lantebex_isstop was set to true just before.
            page.Call("interactionObject", "OnDurationChanged");
            Assert.Equal(TimeSpan.FromMinutes(50), viewModel.CalucaltedTimeSpan);
            Assert.True(viewModel.IsStarted);
        }
    }
}
