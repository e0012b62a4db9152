// Stand-in for the licence check. Its validation is not in these sources and no key is made
// for it: this stand-in always refuses, so the check in CollageWindow's constructor stays in force.
using System.Collections.Generic;
using System.Windows;

namespace App.Printing
{
    static class StartupGuard
    {
        public static bool IsValid()
        {
            return false;
        }

        public static bool IsReady()
        {
            return false;
        }

        public static Dictionary<string, string> GetInfo()
        {
            return new Dictionary<string, string>();
        }

        public static void Shutdown()
        {
            Application.Current.Shutdown();
        }
    }
}
