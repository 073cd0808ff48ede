/*
 * Drives the timer app through the StandIn phone the way a user would. Each test launches the app,
 * presses application-bar buttons by their text, taps txtTime and picks a length, and checks the
 * text that Phone.Screen renders. Some tests wait out real countdown ticks with Thread.Sleep.
 * Settings and the license flag are set back after use, while tiles pile up from test to test.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using StandIn;
using Stop_the_Music_;
using Xunit;

// The stand-in holds one phone's state, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class Jobs
    {
        // A real tick of the countdown.
        const int Tick = 61000;

        /// <summary>
        /// Launching anew drops any earlier app, so each test starts from MainPage; either button
        /// then opens TimerPage, the 固定 one with its query key.
        /// </summary>
        static void Open(string button, int minutes)
        {
            Phone.Launch(typeof(App));
            Phone.Press(button);
            Pick(minutes);
        }

        /// <summary>
        /// The tap on txtTime must come first, because Phone.Pick casts the current page to the
        /// picker's page and throws otherwise.
        /// </summary>
        static void Pick(int minutes)
        {
            Phone.Tap("txtTime");
            Phone.Pick(TimeSpan.FromMinutes(minutes));
        }

        static void Shows(string part) => Assert.Contains(part, Phone.Screen());

        [Fact]
        public void LaunchStartsTheServicesAndShowsMainPage()
        {
            Phone.Launch(typeof(App));
            // The count is taken after Launch returns, so a higher count 300 ms later shows Update
            // being called again after start.
            int updates = FrameworkDispatcher.Updates;
            Thread.Sleep(300);
            Assert.IsType<MainPage>(Phone.Page);
            Assert.Contains(PhoneApplicationService.Current, Application.Current.ApplicationLifetimeObjects.Cast<object>());
            Assert.True(FrameworkDispatcher.Updates > updates);
        }

        [Fact]
        public void PickedLengthIsShownAndEnablesStart()
        {
            Open("定时器", 90);
            // Screen writes enabled buttons as [text] and disabled ones as (text); 90 minutes
            // shows as 01:30, so the time reads hours:minutes.
            Shows("Tap Start... | 01:30\n[开始] (暂停) (撤销)");
            Pick(0);
            Shows("00:00\n(开始)");
        }

        [Fact]
        public void CountdownStopsTheMusicAtZero()
        {
            Open("定时器", 1);
            Phone.PlayMusic();
            Phone.Press("开始");
            // Tapping the time while it runs must not open the picker, or the page would have no
            // content and the next check would fail.
            Phone.Tap("txtTime");
            Shows("Running... | 00:01\n(开始) [暂停] [撤销]\nad\nidle detection Disabled, music Playing");
            Thread.Sleep(Tick);
            Shows("Stopped! | 00:00\n(开始) (暂停) [撤销]\nad\nidle detection Disabled, music Stopped");
        }

        [Fact]
        public void PauseResumesWithTheTimeLeftUnlessANewLengthIsPicked()
        {
            Open("定时器", 1);
            Phone.Press("开始");
            Phone.Press("暂停");
            Pick(2);
            Phone.Press("开始");
            Thread.Sleep(Tick);
            Phone.Press("暂停");
            // With 2 minutes picked while paused, 00:01 is left one tick later, so the new length
            // replaced the time left from the first run.
            Shows("Paused | 00:01\n[开始] (暂停) (撤销)");
            Phone.Press("开始");
            Thread.Sleep(Tick);
            Shows("Stopped! | 00:00");
        }

        [Fact]
        public void ResetShowsThePickedLengthAgain()
        {
            Open("定时器", 1);
            Phone.Press("开始");
            Thread.Sleep(Tick);
            Phone.Press("撤销");
            Shows("Tap Start... | 00:01\n[开始] (暂停) (撤销)");
            Phone.Press("开始");
            Thread.Sleep(Tick);
            Pick(0);
            Phone.Press("撤销");
            Shows("点击定时器... | 00:00\n(开始)");
        }

        [Fact]
        public void PinMakesATileAndCancelGoesBack()
        {
            Open("固定", 45);
            Shows("Tap Pin... | 00:45\n[固定] [取消]");
            Phone.Press("固定");
            // Set only between the two presses and removed right after, since the settings are
            // static and would leak into later tests.
            IsolatedStorageSettings.ApplicationSettings["TileIndex"] = 1;
            Phone.Press("固定");
            IsolatedStorageSettings.ApplicationSettings.Remove("TileIndex");
            Assert.Matches(": \" \" Images/TimerBackground.png /TimerPage.xaml\\?timer=true&id=[-0-9a-f]{36}&length=0,45\n.*: \"Timer: 00:45\" Images/AltTimerBackground.png ", Phone.Screen());
            Phone.Press("取消");
            Assert.IsType<MainPage>(Phone.Page);
        }

        [Fact]
        public void TileOpensTheTimerRunning()
        {
            Open("固定", 90);
            Phone.Press("固定");
            // OpenTile counts from 1, so Count names the tile just made even though earlier tests
            // left their tiles behind.
            Phone.OpenTile(ShellTile.Tiles.Count);
            Shows("Running... | 01:30\n(开始) [暂停]");
            Phone.Launch(typeof(App), new Uri("/TimerPage.xaml?timer=true&length=0,0", UriKind.Relative));
            Shows("点击定时器... | 00:00\n(开始)");
        }

        [Fact]
        public void TrialShowsAnAdEachTimeTheTimerPageIsShown()
        {
            Phone.Launch(typeof(App));
            Phone.Press("定时器");
            Panel content = (Panel)Phone.Page.FindName("ContentPanel");
            Phone.Tap("txtTime");
            Assert.Empty(content.Children.OfType<AdControl>());
            Phone.Pick(TimeSpan.Zero);
            Assert.Single(content.Children.OfType<AdControl>());
            Phone.Back();
            Assert.Empty(content.Children.OfType<AdControl>());
            // Paid holds only while this press builds the page, then is set back so the other
            // tests still run as a trial.
            LicenseInformation.Paid = true;
            Phone.Press("定时器");
            LicenseInformation.Paid = false;
            Assert.DoesNotContain("\nad\n", Phone.Screen());
        }
    }
}
