/*
 * Drives the XNA Framework from this Silverlight app by having a DispatcherTimer call
 * FrameworkDispatcher.Update while the application service runs. The constructor makes one call at
 * once, and StartService and StopService start and stop the timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Xna.Framework;

namespace Stop_the_Music_
{
    public class XNAFrameworkDispatcherService : IApplicationService
    {
        DispatcherTimer frameworkDispatcherTimer;

        public XNAFrameworkDispatcherService()
        {
            // Create a timer for updating and raising events for XNA Framework
            frameworkDispatcherTimer = new DispatcherTimer();
            // 333333 ticks of 100 ns is about 33.3 ms, roughly thirty updates per second.
            frameworkDispatcherTimer.Interval = TimeSpan.FromTicks(333333);
            frameworkDispatcherTimer.Tick += frameworkDispatcherTimer_Tick;
            FrameworkDispatcher.Update();
        }

        void frameworkDispatcherTimer_Tick(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
        }

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            this.frameworkDispatcherTimer.Start();
        }

        void IApplicationService.StopService()
        {
            this.frameworkDispatcherTimer.Stop();
        }
    }
}
