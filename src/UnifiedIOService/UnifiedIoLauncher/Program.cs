/*
 * Hosts a WCF service for IUnifiedIoContract on a named-pipe endpoint keyed by a guid string, and
 * runs until Enter is pressed on the console. A one-shot idle timer ends the process with exit
 * code 1 once the configured timeout passes with no activity. Each service call calls
 * ResetIdleTimer to push that deadline back. Startup failures are logged, and the debug log is
 * flushed before Main returns.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using HP.SSF.Common;
using IdfSoftware.Contracts;

namespace UnifiedIoLauncher
{
    class Program
    {
        /// <summary>
        /// Read once from config; the same span is used to arm the timer at startup and on every
        /// reset.
        /// </summary>
        static readonly TimeSpan Timeout;
        /// <summary>
        /// The period is infinite, so the timer fires at most once per arming.
        /// </summary>
        static readonly Timer IdleTimer;

        static Program()
        {
            // Timeout must be set before the timer is built, because the timer is armed with it
            // and starts counting during type initialization.
            Timeout = GetTimeout();
            IdleTimer = new Timer(ShutdownAfterIdle, null, Timeout, System.Threading.Timeout.InfiniteTimeSpan);

            DebugLog.Init(@"SOFTWARE\MellaDor\HPSATest", @"C:\ProgramData\MellaDor\HP Support Framework\Debug", "unifiedio", false);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogWithProductInfo(Assembly.GetEntryAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Name, System.Windows.Forms.Application.ProductVersion, true);
            }
        }

        private static TimeSpan GetTimeout()
        {
            double minutes;
            // A missing or non-numeric setting falls back to 10 minutes; for example, "2.5" gives
            // 150 seconds.
            if (Double.TryParse(ConfigurationManager.AppSettings["IdleTimeoutMinutes"], out minutes))
            {
                return TimeSpan.FromMinutes(minutes);
            }
            return TimeSpan.FromMinutes(10);
        }

        private static void ShutdownAfterIdle(object state)
        {
            Console.WriteLine("UnifiedIoLauncher timed out. Shutting down.");
            DebugLog.LogDebugMessage("UnifiedIoLauncher timed out. Shutting down.");

            if (DebugLog.IsDebug)
            {
                DebugLog.LogWithProductInfo(Assembly.GetEntryAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Name, System.Windows.Forms.Application.ProductVersion, false);
            }

            // Exit code 1 marks an idle shutdown, while a normal return from Main exits with 0.
            Environment.Exit(1);
        }

        internal static void ResetIdleTimer()
        {
            // Re-arming moves the single firing to a full Timeout from now instead of adding to
            // the time left.
            IdleTimer.Change(Timeout, System.Threading.Timeout.InfiniteTimeSpan);
        }

        static void Main(string[] args)
        {
            try
            {
                // The first argument, if given, is used as the endpoint key without checking that
                // it is a guid.
                var guid = args.Length == 0 ? Guid.NewGuid().ToString() : args[0];

                using (var shost = new ServiceHost(typeof(UnifiedIoImpl)))
                {
                    // Fault messages carry exception details whether or not the configuration
                    // already added this behavior.
                    var behavior = shost.Description.Behaviors.Find<ServiceDebugBehavior>();
                    if (behavior == null)
                    {
                        shost.Description.Behaviors.Add(new ServiceDebugBehavior {IncludeExceptionDetailInFaults = true});
                    }
                    else if (behavior.IncludeExceptionDetailInFaults == false)
                    {
                        behavior.IncludeExceptionDetailInFaults = true;
                    }

                    // This restarts the countdown at hosting time, so the process gets a full idle
                    // period to receive its first call.
                    ResetIdleTimer();

                    shost.AddServiceEndpoint(typeof (IUnifiedIoContract), new NetNamedPipeBinding(), UnifiedIoEndpoint.GetServiceEndpoint(guid));
                    // A faulted host is only logged, and Main keeps waiting for Enter.
                    shost.Faulted += new System.EventHandler(shost_Faulted);
                                       
                    shost.Open();

                    DebugLog.LogDebugMessage(String.Format("Service is started with guid '{0}'", guid));

                    Console.WriteLine("Service is started with guid '{0}'.\nPress <ENTER> to exit.", guid);
                    // This blocks the main thread; service calls run on WCF threads and only reset
                    // the idle timer.
                    Console.ReadLine();

                    Console.WriteLine("Shutting down...");
                    shost.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in Open, is logged, and the process then returns
                // normally.
                DebugLog.LogDebugMessage(String.Format("Unknown exception. Terminating: {0}", ex));
            }

            DebugLog.Flush(true);
        }

        static void shost_Faulted(object sender, System.EventArgs e)
        {
            DebugLog.LogDebugMessage(String.Format("Faulted: '{0}', '{1}'", sender, e));
        }
    }
}
