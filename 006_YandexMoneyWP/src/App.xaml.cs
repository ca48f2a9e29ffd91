/*
 * Sets up the phone application: builds the root frame and hands it to a navigation service,
 * resolved from the container, that starts at the start state. Process lifecycle events are tied
 * to that service: deactivation saves navigation states, and activation restores them only when
 * the process was not kept in memory. Unhandled exceptions are shown in a message box and marked
 * handled, and a failed navigation breaks into an attached debugger.
 */
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Yandex.Controls.Navigation;
using Yandex.Ioc;
using Yandex.Money.WP.View;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.Navigation.States;

namespace Yandex.Money.WP
{
    public partial class App : Application
    {
        private bool phoneApplicationInitialized = false;
        private readonly INavigationService _navigationService;

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            // Subscribed before any other setup, so exceptions thrown during component or frame
            // initialization also reach the handler.
            UnhandledException += Application_UnhandledException;

            InitializeComponent();

            InitializePhoneApplication();

            if (System.Diagnostics.Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

            Application.Current.Host.Settings.EnableFrameRateCounter = false;

            // Must run after InitializePhoneApplication, because Init receives RootFrame, which is
            // null until then.
            _navigationService = Yandex.Ioc.IocSingleton<MoneyIocInitializer>.Resolve<INavigationService>();
            _navigationService.Init(RootFrame, new StartState());
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {

        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // False means the process was ended while dormant and then restarted, so in-memory
            // navigation state is gone and has to be reloaded; when the instance was preserved,
            // that state is still live.
            if (e.IsApplicationInstancePreserved == false)
                _navigationService.LoadStates();
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            _navigationService.SaveStates();
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(e.ExceptionObject.Message);
            });
            // Marking the exception handled keeps the application running; the message box is
            // posted through the dispatcher so it is shown on the UI thread.
            e.Handled = true;
        }

        private void InitializePhoneApplication()
        {
            // The guard keeps the frame from being created and wired twice.
            if (phoneApplicationInitialized)
                return;

            RootFrame = new PhoneApplicationFrame();
            RootFrame.UriMapper = (UriMapper)Resources["UriMapper"];
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Unsubscribing makes this run only on the first navigation, which is when the frame
            // becomes the visible root.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        public static bool LightThemeEnabled()
        {
            object visibility = Application.Current.Resources["PhoneLightThemeVisibility"];
            return (System.Windows.Visibility)visibility == System.Windows.Visibility.Visible;
        }
    }
}
