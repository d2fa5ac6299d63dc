/*
 * Starts the app with a ceTwit form as the main window of the message loop.
 */
using System;
using System.Windows.Forms;

namespace ceTwit_sp
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new ceTwit());
        }
    }
}
