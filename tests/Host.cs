using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ActivityTimerApp.ViewModel;
using Crm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ActivityTimerApp.Tests
{
    /// <summary>
    /// Loads the shipped form, changed, as a fresh plug-in (the statics of an earlier page cleared) and runs it up to the licence refusal
    /// </summary>
    internal static class Host
    {
        public static FormPage Start(Action<PageFile> change)
        {
            PageFile file = PageFile.Read("form.json");
            change(file);
            FormPage page = new FormPage(file);
            typeof(ViewModelLocator).GetField("_activityTimerViewModel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            page.Start(new App());
            Utilities.EntityId = Guid.Empty;
            Utilities.Init();
            page.Pump(() => page.ControlHidden);
            return page;
        }

        public static ActivityTimerViewModel ViewModel
        {
            get { return (ActivityTimerViewModel)((MainPage)Application.Current.RootVisual).DataContext; }
        }

        /// <summary>Begins behind the licence check: does what the licensing callback does on a valid record</summary>
        public static ActivityTimerViewModel BehindLicence(FormPage page)
        {
            typeof(ActivityTimerViewModel).GetMethod("LoadCompleted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ViewModel, null);
            Drain(page);
            return ViewModel;
        }

        public static void Click(string button)
        {
            StackPanel buttons = (StackPanel)((StackPanel)((MainPage)Application.Current.RootVisual).Content).Children[1];
            ((Button)buttons.Children.Find(b => ((Button)b).Content.Equals(button))).Click();
        }

        /// <summary>Runs what is queued on the page's UI thread so far</summary>
        public static void Drain(FormPage page)
        {
            bool done = false;
            page.Dispatcher.BeginInvoke(() => done = true);
            page.Pump(() => done);
        }
    }
}
