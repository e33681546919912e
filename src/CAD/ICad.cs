using System.Diagnostics;

namespace ZwStart.CAD
{
    /// <summary>
    /// One installed CAD, as StartCad and the config conditions see it.
    /// </summary>
    public interface ICad
    {
        string Manufacture { get; }
        string Product { get; }
        string Year { get; }
        string Language { get; }
        bool X64 { get; }
        /// <summary>
        /// The install folder.
        /// </summary>
        string Location { get; }
        /// <summary>
        /// The key path of this CAD below HKLM and HKCU, e.g. SOFTWARE\ZWSOFT\ZWCAD\2024\zh-CN.
        /// </summary>
        string RegPath { get; }
        /// <summary>
        /// The names of the subkeys of HKCU\RegPath\Profiles; empty when that key is missing.
        /// </summary>
        string[] ProfileNames { get; }

        Process StartUp(string profile);
    }
}
