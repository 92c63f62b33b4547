/*
 * With arguments, only constructs Form1 from args[0], running no message loop; otherwise runs
 * Form1 as the main window.
 */
using System;
using System.Windows.Forms;

namespace EllaLio
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                new Form1(args[0]);
            }
            else
            {
                Application.Run(new Form1());
            }
        }
    }
}
