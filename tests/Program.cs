using System;
using System.Linq;
using System.Windows.Forms;
using PasswordChangeWarning;

// Run by PasswordChangeWarningTests as a process of its own, so that Application.StartupPath is
// this folder, as it is for PasswordChangeWarning.exe: loads Form1 and prints its label.
static class Program
{
    [STAThread]
    static void Main()
    {
        using (var form = new Form1())
        {
            form.Show();
            Console.Write(form.Controls.OfType<Label>().Single().Text);
        }
    }
}
