/*
 * Declares one callback receiving a WinForms Keys value, which can combine a key code with
 * modifier flags.
 */
using System.Windows.Forms;

namespace SolvaTra.Outlook.Common.CustomRegions
{
    public interface IKeyboardHandler
    {
        void HandleKeyDown(Keys keyPressed);
    }
}
