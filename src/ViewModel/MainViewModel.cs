using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZwStart.CAD;
using ZwStart.Properties;

namespace ZwStart.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        private readonly List<ZwLoaderConfig> _configs;
        private ICad _selectedCad;
        private bool _neverShowAgain = Settings.Default.NeverShowAgain;

        /// <summary>
        /// Reads ZwLoader.json beside the program and keeps the installed CADs that some config
        /// fits.
        /// </summary>
        public MainViewModel()
        {
            var file = Path.Combine(new StartCad().StartDir, "ZwLoader.json");
            _configs = JsonConvert.DeserializeObject<List<ZwLoaderConfig>>(File.ReadAllText(file));
            Cads = ZwCad.GetInstalledCads().Where(cad => _configs.Any(c => c.Valid(cad))).ToArray<ICad>();
            _selectedCad = Cads.FirstOrDefault(cad => cad.RegPath == Settings.Default.LastCad) ?? Cads.FirstOrDefault();
            StartupCommand = new RelayCommand(Startup);
        }

        public ICad[] Cads { get; }

        public ICad SelectedCad
        {
            get => _selectedCad;
            set => Set(ref _selectedCad, value);
        }

        /// <summary>
        /// Saved with the chosen CAD when it starts, so "-i" changes it for one run only.
        /// </summary>
        public bool NeverShowAgain
        {
            get => _neverShowAgain;
            set => Set(ref _neverShowAgain, value);
        }

        public IDialogService DialogServices { get; set; }

        /// <summary>
        /// Ends the launcher once the CAD has started. The window hands it in.
        /// </summary>
        public Action Exit { get; set; }

        public RelayCommand StartupCommand { get; }

        private void Startup()
        {
            try
            {
                var config = _configs.First(c => c.Valid(SelectedCad));
                new StartCad { Cad = SelectedCad, Config = config, Profile = config.DefaultProfile }.Start();
            }
            catch (Exception ex)
            {
                DialogServices.ShowError(ex, Resources.错误, Resources.确定, null);
                return;
            }

            Settings.Default.NeverShowAgain = NeverShowAgain;
            Settings.Default.LastCad = SelectedCad.RegPath;
            Settings.Default.Save();
            Exit?.Invoke();
        }
    }
}
