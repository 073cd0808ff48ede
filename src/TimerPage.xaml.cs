/*
 * Counts down in whole minutes and calls MainPage.StopTheMusic at zero, or, when opened with the
 * pin query key, pins a secondary tile that reopens this page with the chosen length.
 * OnNavigatedTo builds the application bar once per page instance, and starts at once when the
 * query carries timer and a non-zero length. The time picker sets the original length, and Start
 * copies it into the current time unless it is resuming an unchanged pause. A
 * System.Threading.Timer then removes one minute per tick on a pool thread and passes display
 * updates to the UI through Dispatcher. Together, the flags _bTimerRunning, _bTimerPaused and
 * _bTimerChanged decide whether Start restarts or resumes.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using System.Threading;
using Microsoft.Phone.Shell;
using Coding4Fun.Phone.Controls.Toolkit;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Marketplace;

namespace Stop_the_Music_
{
    public partial class TimerPage : PhoneApplicationPage
    {
        private LicenseInformation _LicenseInformation;
        private Timer _tStopTheMusic;
        /// <summary>
        /// The length from the picker or the query; Reset and Pin read it, and Start copies it into
        /// _tsTimerCurrentTime.
        /// </summary>
        private TimeSpan _tsTimerOriginalTime;
        /// <summary>
        /// The remaining time, decremented by TimeCallback on a pool thread and shown on the UI
        /// thread through Dispatcher.
        /// </summary>
        private TimeSpan _tsTimerCurrentTime;
        private AdControl adControl;

        private bool bPin;
        /// <summary>
        /// Set at the end of the first OnNavigatedTo, so coming back to the page neither rebuilds
        /// the application bar nor restarts the countdown.
        /// </summary>
        private bool _bInitialised = false;
        private bool _bTimerRunning = false;
        private bool _bTimerPaused = false;
        /// <summary>
        /// Set when the picker changes the length during a pause, so the next Start reloads the new
        /// length instead of resuming.
        /// </summary>
        private bool _bTimerChanged = false;

        // Constructor
        public TimerPage()
        {
            InitializeComponent();

            _LicenseInformation = new LicenseInformation();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (!_bInitialised)
            {
                ApplicationBar = new ApplicationBar();

                string pin;
                // In pin mode the bar holds Pin and Cancel, and handlers address buttons by
                // position, so Buttons[0] is Pin here and Start otherwise; Pin stays disabled
                // until the picker supplies a non-zero time.
                if (NavigationContext.QueryString.TryGetValue("固定", out pin))
                {
                    bPin = true;

                    ApplicationBar.Buttons.Add(new ApplicationBarIconButton(new Uri("/Toolkit.Content/appbar.pin.rotated.315.png", UriKind.Relative)) { IsEnabled = false, Text = "固定" });
                    ApplicationBar.Buttons.Add(new ApplicationBarIconButton(new Uri("/Toolkit.Content/ApplicationBar.Cancel.png", UriKind.Relative)) { IsEnabled = true, Text = "取消" });

                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Click += new EventHandler(PinButton_Click);
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Click += new EventHandler(CancelButton_Click);
                }
                else
                {
                    bPin = false;

                    // Start, Pause and Reset begin disabled; the handlers and the picker enable
                    // them by index 0, 1 and 2.
                    ApplicationBar.Buttons.Add(new ApplicationBarIconButton(new Uri("/Toolkit.Content/appbar.play.png", UriKind.Relative)) { IsEnabled = false, Text = "开始" });
                    ApplicationBar.Buttons.Add(new ApplicationBarIconButton(new Uri("/Toolkit.Content/appbar.pause.png", UriKind.Relative)) { IsEnabled = false, Text = "暂停" });
                    ApplicationBar.Buttons.Add(new ApplicationBarIconButton(new Uri("/Toolkit.Content/appbar.redo.png", UriKind.Relative)) { IsEnabled = false, Text = "撤销" });

                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Click += new EventHandler(StartButton_Click);
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Click += new EventHandler(PauseButton_Click);
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[2]).Click += new EventHandler(ResetButton_Click);

                    string timer;
                    string length;
                    if (NavigationContext.QueryString.TryGetValue("timer", out timer) && NavigationContext.QueryString.TryGetValue("length", out length))
                    {
                        // The length value is hours,minutes as PinButton_Click writes it; for
                        // example "1,30" gives 1:30:00 and displays 01:30.
                        string[] timerLength = length.Split(new char[] { ',' });
                        _tsTimerOriginalTime = new TimeSpan(Convert.ToInt32(timerLength[0]), Convert.ToInt32(timerLength[1]), 0);

                        if (txtTime != null)
                        {
                            txtTime.Text = _tsTimerOriginalTime.Hours.ToString().PadLeft(2, '0') + ":" + _tsTimerOriginalTime.Minutes.ToString().PadLeft(2, '0');

                            if (_tsTimerOriginalTime != TimeSpan.Zero)
                            {
                                // A non-zero length starts the countdown as soon as the page
                                // opens, while a zero length only shows 00:00 and waits.
                                StartButton_Click(this, EventArgs.Empty);
                            }
                        }
                    }
                }

                _bInitialised = true;
            }

            // This runs on every navigation, not only the first, because OnNavigatedFrom removes
            // the ad each time the page is left.
            if (_LicenseInformation.IsTrial())
            {
                if (ContentPanel != null)
                {
                    adControl = new AdControl("YOUR_APPLICATION_ID", "YOUR_AD_UNIT_ID", true)
                    {
                        Height = 80,
                        Width = 480,
                        Margin = new Thickness(-12, 0, -12, 0),
                        Visibility = Visibility.Visible
                    };

                    ContentPanel.Children.Add(adControl);
                }
            }
        }
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (ContentPanel != null)
            {
                if (ContentPanel.Children.Contains(adControl))
                {
                    ContentPanel.Children.Remove(adControl);
                }
            }
            adControl = null;
        }
        private void txtTime_Tap(object sender, GestureEventArgs e)
        {
            // The picker opens only while no countdown is running; during a pause it can still
            // open, and a change then sets _bTimerChanged.
            if (!_bTimerRunning)
            {
                tspTimePicker.OpenPicker();
            }
        }

        private void tspTimePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<TimeSpan> e)
        {
            _tsTimerOriginalTime = e.NewValue;

            if (txtTime != null)
            {
                txtTime.Text = e.NewValue.Hours.ToString().PadLeft(2, '0') + ":" + e.NewValue.Minutes.ToString().PadLeft(2, '0');
                // A countdown from zero never ends, so zero disables Start (Pin) again.
                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = e.NewValue != TimeSpan.Zero;

                if (e.NewValue != TimeSpan.Zero)
                {
                    txtStatus.Text = bPin ? "Tap Pin..." : "Tap Start...";
                }
            }

            if(_bTimerPaused)
            {
                _bTimerChanged = true;
            }
        }

        #region Event Handlers
        // Start button event handler
        void StartButton_Click(object sender, EventArgs e)
        {
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IsEnabled = true;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[2]).IsEnabled = true;

            // Keep the application running under the lock screen
            PhoneApplicationService.Current.ApplicationIdleDetectionMode = Microsoft.Phone.Shell.IdleDetectionMode.Disabled;

            if (!_bTimerRunning)
            {
                // The remaining time is kept only after a pause with no picker change since; a
                // fresh start, a Reset (which clears _bTimerPaused) or a changed length reloads
                // the original.
                if (!_bTimerPaused || (_bTimerPaused && _bTimerChanged))
                {
                    _tsTimerCurrentTime = _tsTimerOriginalTime;
                }
            }

            // The first tick comes after 60000 ms and then every 60000 ms, each removing one
            // minute, so 01:30 reaches zero after 90 ticks; resuming builds a new timer, so the
            // minute in progress at a pause starts again in full.
            _tStopTheMusic = new Timer(TimeCallback, null, 60000, 60000);

            _bTimerChanged = false;
            _bTimerRunning = true;
            txtStatus.Text = "Running...";
        }

        // Pause button event handler
        void PauseButton_Click(object sender, EventArgs e)
        {
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = true;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IsEnabled = false;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[2]).IsEnabled = false;

            _bTimerRunning = false;
            _bTimerPaused = true;
            // Disposing stops the ticks, and _tsTimerCurrentTime keeps the remaining time for a
            // later resume.
            _tStopTheMusic.Dispose();
            txtStatus.Text = "Paused";
        }

        // Reset button event handler
        void ResetButton_Click(object sender, EventArgs e)
        {
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = _tsTimerOriginalTime != TimeSpan.Zero;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IsEnabled = false;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[2]).IsEnabled = false;

            _bTimerRunning = false;
            _bTimerPaused = false;
            _tStopTheMusic.Dispose();

            if (txtTime != null)
            {
                txtTime.Text = _tsTimerOriginalTime.Hours.ToString().PadLeft(2, '0') + ":" + _tsTimerOriginalTime.Minutes.ToString().PadLeft(2, '0');
            }

            // A zero length leaves Start disabled, so the status asks for the timer to be set
            // instead of tapping Start.
            if (_tsTimerOriginalTime != TimeSpan.Zero)
            {
                txtStatus.Text = "Tap Start...";
            }
            else
            {
                txtStatus.Text = "点击定时器...";
            }
        }

        // Pin button event handler
        void PinButton_Click(object sender, EventArgs e)
        {
            // Obtain the settings for the application
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            string title = " ";
            Uri img = new Uri("Images/TimerBackground.png", UriKind.Relative);

            int tileIndex;
            // Only a stored TileIndex of 1 selects the tile with the length in its title and the
            // alternative background; a missing or other value keeps the blank title and the
            // default image.
            if (settings.TryGetValue<int>("TileIndex", out tileIndex))
            {
                if (tileIndex == 1)
                {
                    title = "Timer: " + _tsTimerOriginalTime.Hours.ToString().PadLeft(2, '0') + ":" + _tsTimerOriginalTime.Minutes.ToString().PadLeft(2, '0');
                    img = new Uri("Images/AltTimerBackground.png", UriKind.Relative);
                }
            }

            StandardTileData tileData = new StandardTileData { Title = title, BackgroundImage = img };

            // A new Guid gives each tile its own navigation URI, so the same length can be pinned
            // again; 0 h 45 min is written as length=0,45, which the split in OnNavigatedTo reads
            // back.
            ShellTile.Create(new Uri("/TimerPage.xaml?timer=true&id=" + Guid.NewGuid() + "&length=" + _tsTimerOriginalTime.Hours + "," + _tsTimerOriginalTime.Minutes, UriKind.Relative), tileData);
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        private void TimeCallback(Object obj)
        {
            // This runs on a thread-pool thread, which is why the display updates below are queued
            // through Dispatcher.
            _tsTimerCurrentTime = _tsTimerCurrentTime.Subtract(new TimeSpan(0, 0, 1, 0));

            Dispatcher.BeginInvoke(() =>
            {
                txtTime.Text = _tsTimerCurrentTime.Hours.ToString().PadLeft(2, '0') + ":" + _tsTimerCurrentTime.Minutes.ToString().PadLeft(2, '0');

                // At zero the music is stopped and Pause is disabled, so Reset remains the way
                // back to the full length.
                if (_tsTimerCurrentTime == TimeSpan.Zero)
                {
                    MainPage.StopTheMusic();
                    txtStatus.Text = "Stopped!";
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IsEnabled = false;
                }
            });

            // The same check runs on the timer thread, so the timer is disposed and the running
            // flag cleared once the count reaches zero.
            if (_tsTimerCurrentTime == TimeSpan.Zero)
            {
                _bTimerRunning = false;
                _tStopTheMusic.Dispose();
            }
        }
        #endregion
    }
}
