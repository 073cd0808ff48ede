/*
 * Builds the main page's application bar with a timer button and a pin button. Both buttons open
 * TimerPage, and the pin button adds a 固定 query key. A static call stops XNA music playback.
 */
using System;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;

namespace Stop_the_Music_
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();

            ApplicationBar = new ApplicationBar();

            // The Click handlers below are wired by index, so the order of these two Add calls
            // decides which handler each button gets.
            ApplicationBar.Buttons.Add(new ApplicationBarIconButton(new Uri("/Images/appbar.timer.png", UriKind.Relative)) { Text = "定时器" });
            ApplicationBar.Buttons.Add(new ApplicationBarIconButton(new Uri("/Toolkit.Content/appbar.pin.rotated.315.png", UriKind.Relative)) { Text = "固定" });

            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Click += new EventHandler(TimerButton_Click);
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Click += new EventHandler(PinButton_Click);
        }

        // TimerPage calls this when its countdown reaches zero.
        public static void StopTheMusic()
        {
            // MediaPlayer throws InvalidOperationException until FrameworkDispatcher.Update has
            // been called, so this call needs that to have happened first.
            MediaPlayer.Stop();
        }

        void TimerButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/TimerPage.xaml", UriKind.Relative));
        }

        // TimerPage only looks for the 固定 key, so its value is a placeholder.
        void PinButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/TimerPage.xaml?固定=1", UriKind.Relative));
        }
    }
}
