using GalaSoft.MvvmLight.Views;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZwStart.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, IDialogService
    {
        public MainWindow()
        {
            // DataContext comes from XAML, so Vm is null until InitializeComponent has run.
            InitializeComponent();
            Vm.DialogServices = this;
            // Ends the launcher at once, so no window shows after the CAD has started.
            Vm.Exit = () => Environment.Exit(0);
            if (Vm.Cads.Length == 0)
            {
                // With no installed CAD the window shows the error and then closes.
                ShowError(Properties.Resources.没有找到已经安装的中望CAD平台_请先安装对应版本中望CAD,
                    Properties.Resources.错误,
                    Properties.Resources.确定, () => { this.Close(); });
            }
            else
            {
                // Starts the CAD from the constructor, before the window is shown. "-i" on the
                // command line turns this off.
                if (Vm.NeverShowAgain && Vm.SelectedCad != null)
                {
                    Vm.StartupCommand.Execute(null);
                }
            }
        }

        public ZwStart.ViewModel.MainViewModel Vm => DataContext as ZwStart.ViewModel.MainViewModel;

        /// <summary>
        /// buttonText is ignored. MessageBox is modal, so the callback runs only after the box
        /// closes.
        /// </summary>
        public Task ShowError(string message, string title, string buttonText, Action afterHideCallback)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error
            );
            afterHideCallback?.Invoke();
            return null;
        }

        public Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
        {
            return ShowError(error.Message, title, buttonText, afterHideCallback);
        }

        public Task ShowMessage(string message, string title)
        {
            return ShowMessage(message, title, null, null);
        }

        public Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK);
            afterHideCallback?.Invoke();
            return null;
        }

        public Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText,
            Action<bool> afterHideCallback)
        {
            
            var result = MessageBox.Show(message, title, MessageBoxButton.OKCancel);
            // Only OK counts as true. Closing the box with its close button counts as Cancel.
            afterHideCallback?.Invoke(result == MessageBoxResult.OK);
            return null;
        }

        public Task ShowMessageBox(string message, string title)
        {
            MessageBox.Show(message, title);
            return null;
        }

        private void MainWindow_OnMouseMove(object sender, MouseEventArgs e)
        {
            
        }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so other buttons are ignored here.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
