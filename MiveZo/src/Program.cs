using System;
using MiveZo.Moudle.Update;

namespace MiveZo
{
    static class Program
    {
        /// <summary>
        /// Checks for updates in the foreground, or in the background when started with
        /// "/background".
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            new AppUpdateManager(Array.IndexOf(args, "/background") >= 0).Start();
        }
    }
}
