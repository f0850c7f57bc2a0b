// Stand-in for MELVOLIXSettings.exe, the settings program that PasswordChangeWarning.exe opens; the real
// one can't be had here. It prints that it was started and the path of the GDS_Rest.xml beside it.
using System;
using System.IO;

namespace MELVOLIXSettings
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("MELVOLIXSettings stand-in started, settings file: " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GDS_Rest.xml"));
        }
    }
}
