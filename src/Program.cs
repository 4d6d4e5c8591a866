/*
 * Runs frmMain's message loop until that form closes.
 */
using System.Windows.Forms;
namespace Bramero.MobileSMS
{
    static class Program
    {
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
