/*
 * Shows a message window that closes itself after a delay given in milliseconds. On load, the
 * stored text goes into TB_Tips and a DispatcherTimer starts. On its first tick the timer is
 * stopped, its handler is removed, and Close is queued on the application dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ELLEDEX.UI.Commons
{
    /// <summary>
    /// MessagePromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessagePromptWindow : Window
    {

        private string content = string.Empty;
        private int time;
        public MessagePromptWindow(string Content, int Time)
        {
            InitializeComponent();
            this.content = Content;
            this.time = Time;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TB_Tips.Text = content;
            StartCloseTimer(time);
        }
        private void StartCloseTimer(int time)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(time);
            timer.Tick += TimerTick;
            timer.Start();
        }
        private void TimerTick(object sender, EventArgs e)
        {
            DispatcherTimer t = (DispatcherTimer)sender;
            // Stopping the timer and removing the handler keep it from firing again, so Close is
            // requested only once for each window.
            t.Stop();
            t.Tick -= TimerTick;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Close();
            }));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
