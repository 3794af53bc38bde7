/*
 * Starts the application by building one window per active screen entry. Each window's saved
 * placement is restored when it loads and saved again when it closes, and the process ends once
 * the last window has closed. A thread-pool timer drives online license checks. A failed check
 * moves the same timer forward with growing delays, and the third consecutive failed retry ends
 * the process. A success clears the retry counter and restores the 24-hour cadence. The retry
 * counter is the state shared between these timer callback paths.
 */
using System.ServiceModel;
using DraleRel.Handlers;
using DraleRel.Models;
using DraleRel.Models.AuthorizationModels;
using DraleRel.Models.SetupSpesificModels;
using DraleRel.Views;
using DraleRel.Views.Screens;

namespace DraleRel;

public class AppContext : ApplicationContext
{
    /// <summary>
    /// One timer serves the first run, the backoff retries and the reset; calling Change on it
    /// replaces the pending due time instead of adding another timer.
    /// </summary>
    private readonly System.Threading.Timer _licenseCheckTimer;
    /// <summary>
    /// Counts consecutive failed checks; ResetRetryCount clears it after a successful one.
    /// </summary>
    private int _retryCount;
    private const int MaxRetryCount = 3;

    public AppContext()
    {
        // Old log cleanup runs in the background so it does not delay window creation.
        Task.Run(() => { Logger.DeleteOlderLogs(); });

        var activeScreens = ScreenSetupHandler.ScreenList.Where(x => x.IsActive).ToList();
        // With no active screen there is nothing to show, so the process exits before any form or
        // timer exists.
        if (activeScreens.Count == 0)
        {
            Environment.Exit(0);
        }

        GlobalVariables.InitOrderlineRules();
        GlobalVariables.InitSortingOrder();
        var formList = new List<Form>();
        // Each form carries its screen entry in Tag; Form_Load and Form_FormClosed cast Tag back
        // to ScreenAndPositionModel, so every form created here must be tagged this way. Screen
        // types not handled by the switch get no form.
        for (var i = 0; i < activeScreens.Count; i++)
        {
            switch (activeScreens[i].ScreenType)
            {
                case ScreenTypes.KitchenScreen:
                    formList.Add(new KitchenView { Tag = activeScreens[i] });
                    break;
                case ScreenTypes.WaiterScreen:
                    formList.Add(new WaiterView { Tag = activeScreens[i] });
                    break;
                case ScreenTypes.CustomerDisplayScreen:
                    formList.Add(new CustomerDisplayView { Tag = activeScreens[i] });
                    break;
                case ScreenTypes.Backoffice:
                    // A backoffice entry also switches on backoffice mode in KitchenComHandler.
                    KitchenComHandler.BackofficeEnabled = true;
                    formList.Add(new BackofficeView { Tag = activeScreens[i] });
                    break;
            }
        }

        foreach (var form in formList)
        {
            // Handlers are attached before Show so Load fires with Form_Load already subscribed.
            form.Load += Form_Load;
            form.FormClosed += Form_FormClosed;
            form.FormClosing += Form_FormClosing;
            form.Show();
        }

        // License check timer (24-hour interval)
        _licenseCheckTimer = new System.Threading.Timer(async _ => await LicenseCheckRoutine(),
            null, TimeSpan.FromSeconds(10), TimeSpan.FromHours(24)); // First run after 10 seconds
    }

    private async Task LicenseCheckRoutine()
    {
        try
        {
            // A false result and a thrown exception each count as one failed attempt.
            if (!await LicenseCheck.Authorize())
            {
                await RetryAuthorization();
            }
            else
            {
                ResetRetryCount();
            }
        }
        catch (Exception ex)
        {
            Logger.ExceptionLogger("License check failed", ex);
            await RetryAuthorization();
        }
    }

    private async Task RetryAuthorization()
    {
        _retryCount++;

        // Counts 1 to 3 reschedule; when the third retry also fails the count reaches 4 and the
        // else branch ends the process.
        if (_retryCount <= MaxRetryCount)
        {
            // Exponential backoff
            var delaySeconds = (int)Math.Pow(2, _retryCount - 1) * 20; // 20s, 40s, 80s
            Logger.GeneralLogger($"Retrying license authorization in {delaySeconds} seconds.");

            // Only the next due time moves and the period stays 24 hours; a success then calls
            // ResetRetryCount, while another failure moves the due time again.
            _licenseCheckTimer.Change(TimeSpan.FromSeconds(delaySeconds), TimeSpan.FromHours(24));
        }
        else
        {
            Logger.GeneralLogger("Maximum retry attempts reached. Exiting application.");
            MessageBox.Show(
                "OBS! kunne ikke verifisere lisensen online. Vennligst ta kontakt med din forhandler.");
            Environment.Exit(0);
        }
    }

    private void ResetRetryCount()
    {
        _retryCount = 0;
        _licenseCheckTimer.Change(TimeSpan.FromHours(24), TimeSpan.FromHours(24)); // Reset to normal check interval
    }

    private async void Form_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Count is 1 while the last open window is closing, so the logout is sent only for the
        // final window.
        if (Application.OpenForms.Count == 1)
        {
            await LicenseCheck.LogoutUser();
        }
    }

    private void Form_FormClosed(object sender, FormClosedEventArgs e)
    {
        var form = sender as Form;
        var screenObj = ((ScreenAndPositionModel)form.Tag);
        // A minimized window's placement is not saved, so the entry keeps its previously stored
        // location and size.
        if (form.WindowState != FormWindowState.Minimized)
        {
            screenObj.ScreenLocation = form.Location;
            // When maximized, RestoreBounds gives the normal-state size, so the stored size is the
            // restored size and not the full-screen one.
            screenObj.ScreenSize = form.WindowState == FormWindowState.Normal ? form.Size : form.RestoreBounds.Size;

            screenObj.ScreenWindowState = form.WindowState;
            screenObj.IsActive = true;
        }

        // Called on every close, after this form's entry has been updated.
        ScreenSetupHandler.ScreenListDeAndSerialize(true);

        // Zero open forms means the last window just closed; the log entries below record the
        // state of the database worker at exit.
        if (Application.OpenForms.Count == 0)
        {
            if (KitchenComHandler.DatabaseCommunicationBGW.IsBusy &&
                KitchenComHandler.OrderList.Count > 0)
            {
                var orderIDList = KitchenComHandler.OrderList.Select(x => x.OrderID).ToList();
                Logger.GeneralLogger(
                    $"The program ended with orders still active:{string.Join(", ", orderIDList)}");
            }
            else if (!KitchenComHandler.DatabaseCommunicationBGW.IsBusy)
            {
                Logger.GeneralLogger(
                    "The program ended while the Database communication BackgroundWorker was down");
            }


            // Stops the log consumer and requests cancellation of both background workers before
            // the process ends.
            Logger.Stop();
            KitchenComHandler.DisplayTimerUpdateBGW.CancelAsync();
            KitchenComHandler.DatabaseCommunicationBGW.CancelAsync();
            Environment.Exit(0);
        }
    }

    private void Form_Load(object sender, EventArgs e)
    {
        var form = sender as Form;
        var screenObj = ((ScreenAndPositionModel)form.Tag);
        // A stored size under 50 pixels in either dimension counts as no saved placement. The form
        // is then maximized on the screen at DeviceIndex, or on the first screen when the index is
        // out of range. Example: size 0x0 with DeviceIndex 1 and two screens maximizes it on the
        // second screen.
        if (screenObj.ScreenSize.Height < 50 || screenObj.ScreenSize.Width < 50)
        {
            if (screenObj.DeviceIndex >= 0 && screenObj.DeviceIndex < Screen.AllScreens.Length)
            {
                var screen = Screen.AllScreens[screenObj.DeviceIndex];
                form.Location = screen.WorkingArea.Location;
                form.WindowState = FormWindowState.Maximized;
            }
            else
            {
                form.Location = Screen.AllScreens[0].WorkingArea.Location;
                form.WindowState = FormWindowState.Maximized;
            }
        }
        else
        {
            // This tests the form's current state, before the stored state is applied below; a
            // maximized form is placed at its stored device's working area instead of the stored
            // location.
            if (form.WindowState == FormWindowState.Maximized)
            {
                var screen = Screen.AllScreens[screenObj.DeviceIndex];
                form.Location = screen.WorkingArea.Location;
            }
            else
            {
                form.Location = screenObj.ScreenLocation;
            }

            form.Size = screenObj.ScreenSize;
            form.WindowState = screenObj.ScreenWindowState;
        }
    }
}
