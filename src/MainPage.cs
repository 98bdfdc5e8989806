using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ActivityTimerApp.Converters;
using ActivityTimerApp.ViewModel;

namespace ActivityTimerApp
{
    /// <summary>
    /// The timer's view, written in code
    /// </summary>
    public class MainPage : UserControl
    {
        private readonly BoolToVisibilityConverter _visibilityConverter = new BoolToVisibilityConverter();
        private readonly TextBlock _timeText = new TextBlock();
        private readonly TextBlock _busyText = new TextBlock { Text = "Loading..." };
        private readonly StackPanel _buttons = new StackPanel();
        private readonly Button _startButton = new Button { Content = "Start" };
        private readonly Button _stopButton = new Button { Content = "Stop" };
        private readonly Button _resetButton = new Button { Content = "Reset" };

        public MainPage()
        {
            ActivityTimerViewModel viewModel = new ViewModelLocator().ActivityTimerViewModel;
            DataContext = viewModel;
            _startButton.Command = viewModel.Start;
            _stopButton.Command = viewModel.Stop;
            _resetButton.Command = viewModel.Reset;
            _buttons.Children.Add(_startButton);
            _buttons.Children.Add(_stopButton);
            _buttons.Children.Add(_resetButton);
            StackPanel layoutRoot = new StackPanel();
            layoutRoot.Children.Add(_timeText);
            layoutRoot.Children.Add(_buttons);
            layoutRoot.Children.Add(_busyText);
            Content = layoutRoot;
            viewModel.PropertyChanged += new PropertyChangedEventHandler(viewModel_PropertyChanged);
            Refresh(viewModel);
        }

        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh((ActivityTimerViewModel)sender);
        }

        private void Refresh(ActivityTimerViewModel viewModel)
        {
            _timeText.Text = viewModel.CalucaltedTimeSpan.ToString();
            _busyText.Visibility = ToVisibility(viewModel.ShowBusyIndicator);
            _buttons.Visibility = ToVisibility(viewModel.CrmFormType);
            _startButton.Visibility = ToVisibility(!viewModel.IsStarted);
            _stopButton.Visibility = ToVisibility(viewModel.IsStarted);
        }

        private Visibility ToVisibility(object value)
        {
            return (Visibility)_visibilityConverter.Convert(value, typeof(Visibility), null, null);
        }
    }
}
