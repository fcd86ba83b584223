/*
 * Command for the notify icon: it logs the selection and calls Maximize(false) on the main window,
 * and it can always execute.
 */
using System;
using Logging;
using System.Windows.Input;

namespace Dorvoza
{
    public class NotifyIconCommand : ICommand
    {

        public void Execute(object parameter)
        {
            Log.Info("通知アイコンを選択");
            App.MainWindow.Maximize(false);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
