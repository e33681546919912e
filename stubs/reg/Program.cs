// Stand-in for Windows' reg.exe: does "reg import <file>" through Microsoft.Win32.Registry, for
// the HKEY_CURRENT_USER keys and the string and dword values that the profile template uses.
using Microsoft.Win32;
using System;
using System.IO;
using System.Text.RegularExpressions;

static class Program
{
    static readonly Regex Value = new Regex(
        @"^(?:@|""((?:[^""\\]|\\.)*)"")=(?:""((?:[^""\\]|\\.)*)""|dword:([0-9a-fA-F]{8}))$");

    static int Main(string[] args)
    {
        if (args.Length != 2 || !args[0].Equals("import", StringComparison.OrdinalIgnoreCase))
        {
            Console.Error.WriteLine("usage: reg import <file>");
            return 1;
        }

        string[] lines;
        try
        {
            // The byte order mark gives the encoding.
            lines = File.ReadAllLines(args[1]);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }

        if (lines.Length == 0 || lines[0] != "Windows Registry Editor Version 5.00")
        {
            Console.Error.WriteLine($"{args[1]} is not a registry file");
            return 1;
        }

        const string root = "[HKEY_CURRENT_USER\\";
        RegistryKey key = null;
        foreach (var line in lines)
        {
            if (line.StartsWith(root) && line.EndsWith("]"))
            {
                key?.Dispose();
                key = Registry.CurrentUser.CreateSubKey(line.Substring(root.Length, line.Length - root.Length - 1));
                continue;
            }

            var m = Value.Match(line);
            if (key == null || !m.Success)
            {
                // Lines that match neither form are skipped, such as key deletions [-...] and hex
                // or removed values, which reg.exe would apply.
                continue;
            }

            var name = Unescape(m.Groups[1].Value);
            if (m.Groups[3].Success)
            {
                key.SetValue(name, unchecked((int)Convert.ToUInt32(m.Groups[3].Value, 16)));
            }
            else
            {
                key.SetValue(name, Unescape(m.Groups[2].Value));
            }
        }

        key?.Dispose();
        return 0;
    }

    static string Unescape(string s) => Regex.Replace(s, @"\\(.)", "$1");
}
