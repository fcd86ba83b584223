/*
 * Shows a camera's recorded events in a full-screen, topmost window, bound to an EventRecord built
 * over the camera's video folder. A FileSystemWatcher on that folder calls UpdateList when an .xml
 * file appears or an event file is deleted. UpdateList queues the rescan onto the UI thread and
 * refreshes the default collection view. The filter and sort handlers change that same default
 * view, so a filter and a sort order apply together. The delete handlers ask for confirmation,
 * then call DeleteEventFiles, which sets m_Updating so watcher-triggered rescans are skipped while
 * files go. EnableDeleteButtons recounts items after each change so the button labels stay
 * current.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Dorvoza
{
    public partial class EventListWindow : Window
    {
        private Camera m_Camera;
        /// <summary>
        /// Bound as the DataContext; its MotionEvents collection is what the list view sorts,
        /// filters and deletes from.
        /// </summary>
        private EventRecord m_Events;
        private FileSystemWatcher m_Watcher;
        /// <summary>
        /// True while DeleteEventFiles runs; UpdateList returns at once while it is set.
        /// </summary>
        private bool m_Updating = false;

        public EventListWindow(Camera camera)
        {
            InitializeComponent();

            m_Camera = camera;
            Title = $"イベント - {System.Reflection.Assembly.GetEntryAssembly().GetName().Name}";
            CameraName.Text = m_Camera.Name;
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Topmost = true;
            var config = camera.Configuration;
            // The list comes from the camera's video folder and is limited by the configured event
            // list capacity.
            m_Events = new EventRecord(config.Record.VideoFolder, config.EventListCapacity, true);
            DataContext = m_Events;
            // Apply sorting order
            var view = CollectionViewSource.GetDefaultView(m_Events.MotionEvents);
            // The starting order is newest first, the same order the NewFirst handler sets.
            view.SortDescriptions.Add(new SortDescription("Occured", ListSortDirection.Descending));
            // Watches the whole video folder tree; the Created and Deleted handlers run on a
            // thread-pool thread, not the UI thread.
            m_Watcher = new FileSystemWatcher(config.Record.VideoFolder);
            m_Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            m_Watcher.IncludeSubdirectories = true;
            m_Watcher.Filter = "*.*";
            m_Watcher.Created += new System.IO.FileSystemEventHandler(Watcher_Created);
            m_Watcher.Deleted += new System.IO.FileSystemEventHandler(Watcher_Deleted);
            m_Watcher.EnableRaisingEvents = true;
            // Called last so the button labels show the counts of the list just loaded.
            EnableDeleteButtons();
        }

        /// <summary>
        /// Counts all events and the checked ones over the whole collection, including items a
        /// filter hides. For example, 5 events with 2 checked gives "チェックしたイベント（2件）" enabled and
        /// "すべて（5件）"; with a count of 0 the button is disabled and has no count.
        /// </summary>
        private void EnableDeleteButtons()
        {
            var all = m_Events != null ? m_Events.MotionEvents.Count : 0;
            var checked_items = 0;
            if(m_Events != null)
            {
                foreach (var eventItem in m_Events.MotionEvents)
                {
                    if (eventItem.Checked)
                    {
                        checked_items++;
                    }
                }
            }

            DeleteCheckedButton.IsEnabled = checked_items > 0;
            DeleteCheckedButtonLabel.Text = "チェックしたイベント" + (checked_items > 0 ? String.Format("（{0}件）", checked_items) : "");
            DeleteAllButton.IsEnabled = all > 0;
            DeleteAllButtonLabel.Text = "すべて" + (all > 0 ? String.Format("（{0}件）", all) : "");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Logging.Log.Info("イベント一覧画面を表示しました - {0}", m_Camera.Name);

            // Clearing Mouse.OverrideCursor lets each element show its own cursor again once the
            // window is shown.
            Mouse.OverrideCursor = null;
        }

        private void Watcher_Created(object source, FileSystemEventArgs e)
        {
            // Only file creations count, and only .xml ones, compared in lower case.
            if (e.ChangeType != WatcherChangeTypes.Created)
            {
                return;
            }
            string ext = Path.GetExtension(e.FullPath);
            if (!ext.ToLower().Equals(".xml"))
            {
                return;
            }
            // Waits 200 ms on the watcher thread before the rescan is queued.
            Thread.Sleep(200);
            UpdateList();
        }

        private void Watcher_Deleted(object source, FileSystemEventArgs e)
        {
            // A deletion of any of the four event file types (.jpg, .mp4, .avi, .xml) starts a
            // rescan, compared in lower case.
            if (e.ChangeType != WatcherChangeTypes.Deleted)
            {
                return;
            }
            string ext = Path.GetExtension(e.FullPath);
            if (
                !ext.ToLower().Equals(".jpg") &&
                !ext.ToLower().Equals(".mp4") &&
                !ext.ToLower().Equals(".avi") &&
                !ext.ToLower().Equals(".xml")
            )
            {
                return;
            }
            UpdateList();
        }

        private void UpdateList()
        {
            // This check runs on the calling thread, which is the watcher thread for file events.
            if (m_Updating)
            {
                return;
            }

            // update list
            Logging.Log.Debug("update list - {0}", m_Camera.Name);
            // DataGrid が参照している列挙子の変更は Dispatcher.BeginInvoke() で行わないと例外が発生する
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The grid stays disabled with a wait cursor while the rescan runs. Exceptions are
                // caught and logged, so the grid is enabled again and the cursor restored even
                // when the update fails.
                Cursor = Cursors.Wait;
                this.EventList.IsEnabled = false;
                try
                {
                    Configuration config = m_Camera.Configuration;
                    // The view is refreshed only when Update returns true. The current capacity is
                    // read again each time from the configuration.
                    if (m_Events.Update(config.EventListCapacity))
                    {
                        var view = CollectionViewSource.GetDefaultView(m_Events.MotionEvents);
                        view.Refresh();
                    }
                }
                catch (Exception e)
                {
                    Logging.Log.Error("update list failed: {0}", e.Message);
                }
                this.EventList.IsEnabled = true;
                EnableDeleteButtons();
                Cursor = Cursors.Arrow;
            }));
        }

        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Adds the 200 ms shine effect to the pressed TextBlock icon.
            IconButtonEffect.Shine(sender as TextBlock, 200);
        }       

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBlock).BitmapEffect = null;

            // The shine effect on the close icon is removed before the window closes.
            Close();

            return;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // However the window closes, events are stopped before disposing, so no rescan is
            // queued onto a closed window.
            m_Watcher.EnableRaisingEvents = false;
            m_Watcher.Dispose();
            Logging.Log.Info("イベント一覧画面を閉じました - {0}", m_Camera.Name);
        }

        private void EventListItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Finds the clicked row's position in the underlying collection. An item that is not
            // found (index below 0) is ignored.
            if (EventList.SelectedItem == null)
            {
                return;
            }
            int index = m_Events.IndexOf(EventList.SelectedItem as MotionEvent);
            if (index < 0)
            {
                return;
            }

            Logging.Log.Debug("open event player {0} - {1}...", m_Camera.Name, m_Events.MotionEvents[index].Occured.ToString());
            Mouse.OverrideCursor = Cursors.Wait;

            // The player gets the shared event list and the start index and runs modally. The
            // buttons are recounted only after it closes.
            EventPlayer player = new EventPlayer(m_Camera, m_Events, index);
            player.ShowDialog();
            EnableDeleteButtons();

            Mouse.OverrideCursor = null;
        }

        /**********
         * イベントフィルタ
         */
        private void All_Checked(object sender, RoutedEventArgs e)
        {
            // The null guard covers calls that arrive before the constructor has assigned
            // m_Events.
            if (m_Events == null)
            {
                return;
            }
            Logging.Log.Debug("filter all event...");

            var view = CollectionViewSource.GetDefaultView(m_Events.MotionEvents);
            // Replacing Filter with one that always returns true shows every item again. The sort
            // order is left as it is.
            view.Filter = x => true;
        }

        private void Alarm_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Events == null)
            {
                return;
            }
            Logging.Log.Debug("filter alarm event...");

            // 動体検知音声検知のイベントのみ表示
            var view = CollectionViewSource.GetDefaultView(m_Events.MotionEvents);
            view.Filter = x =>
            {
                MotionEvent evt = (MotionEvent)x;
                // Keeps only events whose CautionValue is true.
                return evt.CautionValue;
            };
        }

        private void Longtime_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Events == null)
            {
                return;
            }
            Logging.Log.Debug("filter long time event...");

            var view = CollectionViewSource.GetDefaultView(m_Events.MotionEvents);
            view.Filter = x =>
            {
                MotionEvent evt = (MotionEvent)x;
                // Keeps events that last 30 seconds or more. For example, 29.9 s is hidden and
                // 30.0 s is shown.
                return evt.Duration.TotalSeconds >= 30;
            };
        }

        private void NewFirst_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Events == null)
            {
                return;
            }
            Logging.Log.Debug("sort by timestamp newer first...");

            // 新しい順
            var view = CollectionViewSource.GetDefaultView(m_Events.MotionEvents);
            // The sort list is cleared before adding, so the view always sorts by one key only.
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription("Occured", ListSortDirection.Descending));
        }

        private void OldFirst_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Events == null)
            {
                return;
            }
            Logging.Log.Debug("sort by timestamp older first...");

            // 古い順
            var view = CollectionViewSource.GetDefaultView(m_Events.MotionEvents);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription("Occured", ListSortDirection.Ascending));
            Cursor = Cursors.Arrow;
        }

        private void Magnitude_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Events == null)
            {
                return;
            }
            Logging.Log.Debug("sort by magnitute...");

            var view = CollectionViewSource.GetDefaultView(m_Events.MotionEvents);
            view.SortDescriptions.Clear();
            // Largest MagnitudeValue comes first.
            view.SortDescriptions.Add(new SortDescription("MagnitudeValue", ListSortDirection.Descending));
        }

        /**********
        * 削除ボタン
        */
        private void DeleteAll_Click(object sender, RoutedEventArgs e)
        {
            // The count is of the whole collection, including items the current filter hides.
            var count = m_Events.MotionEvents.Count;
            MessageDialog dialog = new MessageDialog();
            MessageDialog.Result res = dialog.ShowYesNoQuestion("操作ガイド",
            String.Format("本当に削除しますか？" + "\n\nすべてのイベント（{0}件）を削除しようとしています。一度削除したイベントは復元できません。削除する場合は「はい」を、削除を中止する場合は「いいえ」を押してください。", count),
                "IconQuestion");
            if (res == MessageDialog.Result.YES)
            {
                DeleteEventFiles(true);
            }
        }

        private void DeleteChecked_Click(object sender, RoutedEventArgs e)
        {
            // Checked items hidden by a filter are counted too, and they are deleted along with
            // the rest.
            var count = 0;
            if (m_Events != null)
            {
                foreach (var eventItem in m_Events.MotionEvents)
                {
                    if (eventItem.Checked)
                    {
                        count++;
                    }
                }
            }
            MessageDialog dialog = new MessageDialog();
            MessageDialog.Result res = dialog.ShowYesNoQuestion("操作ガイド",
            String.Format("本当に削除しますか？" + "\n\nチェックしたイベント（{0}件）を削除しようとしています。一度削除したイベントは復元できません。削除する場合は「はい」を、削除を中止する場合は「いいえ」を押してください。", count),
                "IconQuestion");
            if (res == MessageDialog.Result.YES)
            {
                DeleteEventFiles();
            }
        }

        /// <summary>
        /// all=true clears the video folder on disk, whatever the list holds. Otherwise it deletes
        /// the files of each checked item. A rescan is queued in both cases.
        /// </summary>
        private void DeleteEventFiles(bool all = false)
        {
            Logging.Log.Debug("delete {0} events...", all ? "all" : "checked");

            BusyWindowHandler busy = new BusyWindowHandler();
            busy.Start();
            // Set before any deletion so watcher events caused by the deletions do not queue
            // rescans.
            m_Updating = true; 

            Logging.Log.Debug("...garbage collection");
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (all)
            {
                // Removes every subdirectory with its contents. A child already removed with its
                // parent makes Directory.Delete throw; the exception is logged and the loop goes
                // on.
                var folders = Directory.EnumerateDirectories(m_Camera.Configuration.Record.VideoFolder, "*", SearchOption.AllDirectories);
                Logging.Log.Debug("...delete all subfolders recursively");
                foreach (var folder in folders)
                {
                    try
                    {
                        var filename = Path.Combine(m_Camera.Configuration.Record.VideoFolder, folder);
                        Logging.Log.Debug("......delete {0}", filename);
                        Directory.Delete(filename, true);
                    }
                    catch (Exception e)
                    {
                        Logging.Log.Debug("DeleteEventFiles failed: {0}", e.Message);
                    }
                }
                // Then removes the event files that are left, including those at the top level of
                // the folder.
                var files = Directory.EnumerateFiles(m_Camera.Configuration.Record.VideoFolder, "*", SearchOption.AllDirectories);
                Logging.Log.Debug("...delete all files");
                foreach (var file in files)
                {
                    var ext = Path.GetExtension(file).ToLower();
                    // Only these extensions, in any letter case, are removed; other files in the
                    // folder stay.
                    if(
                        ext.Equals(".jpg") ||
                        ext.Equals(".mp4") ||
                        ext.Equals(".avi") ||
                        ext.Equals(".xml")
                    )
                    {
                        try
                        {
                            var filename = Path.Combine(m_Camera.Configuration.Record.VideoFolder, file);
                            Logging.Log.Debug("......delete {0}", filename);
                            File.Delete(filename);
                        }
                        catch (Exception e)
                        {
                            Logging.Log.Debug("DeleteEventFiles failed: {0}", e.Message);
                        }
                    }
                }
            }
            else
            {
                // ファイルを削除
                // 一回で全部は削除してくれなかったので仕方なく何回も調べる
                bool done;
                // Each pass deletes the first checked item and then restarts, because removing
                // from the collection inside its foreach would break the enumeration. The loop
                // ends when a pass finds no checked item. It also ends when a deletion throws,
                // leaving later checked items in place. For example, 3 checked items take 3
                // deleting passes and a 4th pass that finds none.
                do
                {
                    done = false;
                    foreach (MotionEvent item in m_Events.MotionEvents)
                    {
                        if (item.Checked)
                        {
                            try
                            {
                                Logging.Log.Debug("...delete {0}", item.Image);
                                File.Delete(item.Image);
                                Logging.Log.Debug("...delete {0}", item.Video);
                                File.Delete(item.Video);
                                Logging.Log.Debug("...delete {0}", item.Info);
                                File.Delete(item.Info);
                                // The item leaves the list only after all three of its files were
                                // deleted without an exception.
                                m_Events.MotionEvents.Remove(item);
                                done = true;
                                break;
                            }
                            catch (Exception e)
                            {
                                Logging.Log.Debug("DeleteEventFiles failed: {0}", e.Message);
                                break;
                            }
                        }
                    }
                } while (done);
            }

            // Queued onto this window's dispatcher, so it runs after this handler returns. By then
            // m_Updating is false again and UpdateList does not skip it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateList();
                EnableDeleteButtons();
            }));
            m_Updating = false;
            busy.Stop();
        }

        /// <summary>
        /// Toggles the checked state of the clicked row and recounts. The event is marked handled
        /// so it goes no further up the tree.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (EventList.SelectedItem == null)
            {
                return;
            }
            int index = m_Events.IndexOf(EventList.SelectedItem as MotionEvent);
            if (index < 0)
            {
                return;
            }
            m_Events.MotionEvents[index].Checked = !m_Events.MotionEvents[index].Checked;
            EnableDeleteButtons();
            e.Handled = true;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are recounted after each checkbox click so the labels match the checked
            // count.
            EnableDeleteButtons();
        }
    }
}
