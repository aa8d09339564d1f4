/*
 * Creates a TenPoint from the command-line arguments, then runs a message loop with no main form.
 */
using System;
using System.Windows.Forms;

namespace K2S
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            TenPoint ten = new TenPoint(args);
            Application.Run();
        }
    }
}
