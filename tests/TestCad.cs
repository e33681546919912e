/*
 * Shared fixtures for the tests. All tests touch the same registry keys, log file and user
 * settings, so parallel runs are turned off for the assembly. TestCad writes a CAD's HKLM key,
 * with an optional Location, and empty HKCU profile keys; Dispose deletes the year key in both
 * hives. ErrorRecorder takes the place of the dialog service so that the errors shown become a
 * list that tests can check.
 */
using GalaSoft.MvvmLight.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZwStart.CAD;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZwStart.Tests
{
    /// <summary>
    /// Registers a CAD under HKLM\SOFTWARE\ZWSOFT, with its profiles under HKCU, and removes both.
    /// </summary>
    sealed class TestCad : IDisposable
    {
        /// <summary>
        /// The folder MainViewModel reads ZwLoader.json from. Tests pass it as the install
        /// Location, so StartUp runs the ZWCAD.exe there, which writes its log beside itself.
        /// </summary>
        public static readonly string Dir = new StartCad().StartDir;
        static readonly string Log = Path.Combine(Dir, "ZWCAD.log");

        readonly string _yearPath;

        public TestCad(string product, string year, string language, string location, params string[] profiles)
        {
            // The path stops at the year, so Dispose removes that year with every language under
            // it, but not the product key.
            _yearPath = $@"SOFTWARE\ZWSOFT\{product}\{year}";
            RegPath = $@"{_yearPath}\{language}";
            using (var key = Registry.LocalMachine.CreateSubKey(RegPath))
            {
                // With a null location the key still exists, but GetInstalledCads skips it.
                if (location != null)
                {
                    key.SetValue("Location", location);
                }
            }
            foreach (var profile in profiles)
            {
                // Only the key's existence matters, so it is closed at once.
                Registry.CurrentUser.CreateSubKey(RegPath + @"\Profiles\" + profile).Dispose();
            }
        }

        public string RegPath { get; }

        /// <summary>
        /// Mono keeps key names in lower case.
        /// </summary>
        public bool Is(ICad cad) => string.Equals(cad.RegPath, RegPath, StringComparison.OrdinalIgnoreCase);

        public RegistryKey OpenProfile(string profile, string subKey = "")
            => Registry.CurrentUser.OpenSubKey($@"{RegPath}\Profiles\{profile}\{subKey}".TrimEnd('\\'));

        public void Dispose()
        {
            // With false, a key that is already gone is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(_yearPath, false);
            Registry.CurrentUser.DeleteSubKeyTree(_yearPath, false);
        }

        public static void ClearLog() => File.Delete(Log);

        /// <summary>
        /// The CAD stand-in runs on its own: waits up to ten seconds for its log.
        /// </summary>
        public static string WaitForLog()
        {
            // 100 tries of 100 ms make the ten seconds. If the log never appears, ReadAllText
            // throws and the test fails.
            for (int i = 0; i < 100 && !File.Exists(Log); i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(200);
            return File.ReadAllText(Log);
        }
    }

    /// <summary>
    /// Records the errors that MainViewModel shows.
    /// </summary>
    sealed class ErrorRecorder : IDialogService
    {
        public readonly List<Exception> Errors = new List<Exception>();

        public Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
        {
            Errors.Add(error);
            // Returns null instead of a Task; MainViewModel ignores the result.
            return null;
        }

        /// <summary>
        /// Any other dialog call throws, so an unexpected message fails the test.
        /// </summary>
        public Task ShowError(string message, string title, string buttonText, Action afterHideCallback) => throw new NotSupportedException();
        public Task ShowMessage(string message, string title) => throw new NotSupportedException();
        public Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback) => throw new NotSupportedException();
        public Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback) => throw new NotSupportedException();
        public Task ShowMessageBox(string message, string title) => throw new NotSupportedException();
    }
}
