/*
 * Keeps the logged-out state as the presence of a marker file in the application data folder and
 * drives a ribbon button from it. Init stores the button. LogoffClicked flips the state, notifies
 * the shared context asynchronously and invalidates the button, so the ribbon calls the
 * get-callback again for the new label. No state is held in memory, so every read of IsLoggedOut
 * sees the file as it is at that moment.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using CommonUI.Properties;
using Office.Common;
using Office.Common.Ribbon;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;

namespace CommonUI
{
    /// <summary>
    /// The ribbon's log out / log in button. Logging out leaves a "LoggedOut" mark in the application data
    /// folder (logging in removes it) and tells the add-in that the accounts changed; the button's label follows.
    /// </summary>
    public class LogOutInHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IRibbonControlItem _button;

        public static Bitmap Icon
        {
            get { return CachedResources.Minevio; }
        }

        public static string LoggedOutMarkPath
        {
            get { return Path.Combine(CommonUtils.AppDataPath, "LoggedOut"); }
        }

        public static bool IsLoggedOut
        {
            get { return File.Exists(LoggedOutMarkPath); }
        }

        public void Init(IRibbonControlItem button)
        {
            _button = button;
        }

        public void Invalidate()
        {
            if (_button != null)
            {
                _button.Invalidate();
            }
        }

        public void LogoffClicked()
        {
            try
            {
                if (IsLoggedOut)
                {
                    // Logging back in needs no confirmation; only logging out asks.
                    File.Delete(LoggedOutMarkPath);
                    _log.Info("Logged in");
                }
                else
                {
                    if (!MessageBox.ShowQuestionYesNo("Log out of all accounts?"))
                    {
                        return;
                    }
                    // Creates the folder first in case it is absent; the file holds the UTC time
                    // of logout in round-trip ("o") format.
                    Directory.CreateDirectory(Path.GetDirectoryName(LoggedOutMarkPath));
                    File.WriteAllText(LoggedOutMarkPath, DateTime.UtcNow.ToString("o"));
                    _log.Info("Logged out");
                }
                // With no context only the button is refreshed.
                if (SolvaTraContext.Context != null)
                {
                    SolvaTraContext.Context.InvokeAsync(this, new MinevioProvidersChangedEventArgs());
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown, and the button is still invalidated below, so
                // its label follows whatever the file now says.
                _log.Error("Log out/in failed", ex);
                MessageBox.ShowErrorOk(ex.Message);
            }
            Invalidate();
        }

        public object OnLoggoffButton_GetCallback(RibbonCallbackArgs args)
        {
            switch (args.Property)
            {
                case RibbonPropertiesCallback.Label:
                    // Read from the file at each callback, so the label always matches the marker.
                    return IsLoggedOut ? "Log in" : GStrings.LogOut;
                case RibbonPropertiesCallback.Image:
                    return Icon.GetPicture();
                case RibbonPropertiesCallback.Visible:
                case RibbonPropertiesCallback.Enabled:
                    // The button is always visible and enabled, whatever the state.
                    return true;
                default:
                    return null;
            }
        }
    }
}
