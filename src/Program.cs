/*
 * Starts the Windows Forms app and keeps the main window in telap, so DB_Util.gravalog can add
 * lines to its log list.
 */
using System;
using System.Windows.Forms;

namespace SincImendes
{
    public static class Program
    {
        public static TelaPrincipal telap;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            telap = new TelaPrincipal();
            Application.Run(telap);
        }
    }
}
