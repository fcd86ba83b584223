/*
 * Shows a BusyWindow on its own STA thread, which runs its own dispatcher loop, so the overlay
 * keeps rendering while the calling thread is busy. Start blocks until the window is shown. Stop
 * hands Close to that thread; the Closed handler then stops the dispatcher so the thread can end,
 * and clears the shared fields.
 */
using System;
using System.Threading;
using System.Windows;

namespace Dorvoza
{
    public class BusyWindowHandler
    {
        Thread StatusThread;
        BusyWindow Popup;
        AutoResetEvent PopupStarted;

        public void Start()
        {
            StatusThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    Popup = new BusyWindow("IconBusy");
                    Popup.Show();
                    Popup.Closed += (lsender, le) =>
                    {
                        Popup.Dispatcher.InvokeShutdown();
                        Popup = null;
                        StatusThread = null;
                        PopupStarted.Dispose();
                        PopupStarted = null;
                    };

                    PopupStarted.Set();
                    System.Windows.Threading.Dispatcher.Run();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace);
                }
            }));
            StatusThread.SetApartmentState(ApartmentState.STA);
            StatusThread.Priority = ThreadPriority.Normal;
            // The event is created before the thread starts so the thread's Set cannot hit a null
            // event; WaitOne then holds the caller until Show has returned.
            PopupStarted = new AutoResetEvent(false);
            StatusThread.Start();
            PopupStarted.WaitOne();
        }

        public void Stop()
        {
            if (Popup != null)
            {
                Popup.Dispatcher.BeginInvoke(new Action(() => {
                    Popup.Close();
                }));
            }
        }

        

    }
}
