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

        static void Open(string button, int minutes)
        {
            Phone.Launch(typeof(App));
            Phone.Press(button);
            Pick(minutes);
        }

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
            int updates = FrameworkDispatcher.Updates;
            Thread.Sleep(300);
            Assert.IsType<MainPage>(Phone.Page);
            Assert.Contains(PhoneApplicationService.Current, Application.Current.ApplicationLifetimeObjects.Cast<object>());
            Assert.True(FrameworkDispatcher.Updates > updates);
        }
    }
}
