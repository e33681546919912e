using GalaSoft.MvvmLight;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using ZwStart.CAD;
using ZwStart.ViewModel;

namespace ZwStart
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {


        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            // The culture is fixed, so the ResourceManager lookups in LangExtension always pick
            // this culture's resources.
            string culture = "zh-TW";
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);

            // WPF elements format with en-US unless Language is overridden. This runs in Startup,
            // before the StartupUri window is created.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                        typeof(FrameworkElement),
                        new FrameworkPropertyMetadata(
                                System.Windows.Markup.XmlLanguage.GetLanguage(
                                        System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));


            // Lets config paths refer to the launcher directory as %CurDir%, because ParsePath
            // expands environment variables.
            Environment.SetEnvironmentVariable("CurDir", Path.GetDirectoryName(typeof(App).Assembly.Location));
            if (e.Args.Contains("-i"))
            {
                // "-i" shows the window even if the user chose never to show it again. Otherwise
                // MainWindow starts the CAD on its own.
                MainViewModel.NeverShowAgain = false;
            }
        }
        public ViewModelLocator Locator
            => FindResource("Locator") as ViewModelLocator;
        public MainViewModel MainViewModel => Locator?.Main;
    }
}
