/*
 * Shows, moves and hides one shared notice window, and runs every window change on the application
 * dispatcher so that any thread can call it. ShowNotice sets the text and icon, asks an optional
 * GetWindowPos handler where to place the window, and shows it. HideNotice and CloseNotice clear
 * the text and hide the window after a delay. The text also acts as state: ShowNotice skips a
 * message that matches the current text, and clearing the text on hide lets the same message show
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Threading.Tasks;

namespace ELLEDEX.UI.Commons.Tip
{
    /// <summary>
    /// MindMessageNotice.xaml 的交互逻辑
    /// </summary>
    public partial class MindMessageNotice : Window
    {
        /// <summary>
        /// A handler receives the notice window and returns the screen point for its top-left
        /// corner.
        /// </summary>
        public delegate Point DelWindowPosHandler(Window window);

        public event DelWindowPosHandler GetWindowPos;

        /// <summary>
        /// Created once when the class is first used, so it already exists when any static method
        /// runs, and all of them share it.
        /// </summary>
        public static MindMessageNotice shareInstance = new MindMessageNotice();
        public MindMessageNotice()
        {
            InitializeComponent();
        }
        /// <returns>返回值说明：若消息框已被其他线程打开，返回false， 否则返回true</returns>
        public static bool ShowNotice(string message, MessageNoticeType type = MessageNoticeType.Info)
        {
            if (MindMessageNotice.shareInstance == null)
            {
                return false;
            }
            // A repeat of the text already on screen returns false and leaves the window alone.
            // For example, two ShowNotice("Saved") calls before a hide show the message only once.
            if (Application.Current.Dispatcher.Invoke(() => MindMessageNotice.shareInstance.Des.Text) == message)
            {
                return false;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MindMessageNotice.shareInstance.Des.Text = message;
                string icon = type == MessageNoticeType.Fail ? "pop_error_icon" : type == MessageNoticeType.Warning ? "pop_tips_icon" : "pop_info_icon";
                MindMessageNotice.shareInstance.Icon.Source = new BitmapImage(new Uri("/MindMaker;component/Resource/Img/" + icon + ".png", UriKind.Relative));

                Point point;

                // With no subscriber, the null-conditional call gives null, so the window keeps
                // its current Left and Top.
                Point? result = MindMessageNotice.shareInstance.GetWindowPos?.Invoke(MindMessageNotice.shareInstance);

                point = result.GetValueOrDefault();

                if (result != null)
                {
                    MindMessageNotice.shareInstance.Left = point.X;
                    MindMessageNotice.shareInstance.Top = point.Y;
                }

                MindMessageNotice.shareInstance.Show();
            }));
            return true;
        }

        /// <summary>
        /// Returns at once; after ticks milliseconds, passed to Task.Delay, the hide runs on the
        /// dispatcher.
        /// </summary>
        public static void HideNotice(int ticks)
        {
            if (MindMessageNotice.shareInstance == null)
            {
                return;
            }
            Task.Delay(ticks).ContinueWith(t =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Checked again inside the callback because it runs only after the delay.
                    if (MindMessageNotice.shareInstance != null)
                    {
                        MindMessageNotice.shareInstance.Des.Text = "";
                        MindMessageNotice.shareInstance.Hide();
                    }
                }));
            });
        }

        public static void CloseNotice(string message, MessageNoticeType type = MessageNoticeType.Info)
        {
            // Runs on a pool thread so the two-second wait below blocks neither the caller nor the
            // UI thread.
            Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(message))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (MindMessageNotice.shareInstance != null)
                        {
                            MindMessageNotice.shareInstance.Des.Text = message;
                            switch (type)
                            {
                                default:
                                    break;
                                case MessageNoticeType.Success:
                                    MindMessageNotice.shareInstance.Icon.Source = new BitmapImage(new Uri("/MindMaker;component/Resource/Img/pop_info_icon.png", UriKind.Relative));
                                    break;
                                case MessageNoticeType.Fail:
                                    MindMessageNotice.shareInstance.Icon.Source = new BitmapImage(new Uri("/MindMaker;component/Resource/Img/pop_error_icon.png", UriKind.Relative));
                                    break;
                                case MessageNoticeType.Info:
                                    MindMessageNotice.shareInstance.Icon.Source = new BitmapImage(new Uri("/MindMaker;component/Resource/Img/pop_info_icon.png", UriKind.Relative));
                                    break;
                                case MessageNoticeType.Warning:
                                    MindMessageNotice.shareInstance.Icon.Source = new BitmapImage(new Uri("/MindMaker;component/Resource/Img/pop_tips_icon.png", UriKind.Relative));
                                    break;
                            }
                        }
                    }));
                    // Keeps the final message visible for two seconds before the hide below. A
                    // null or empty message skips this, so the window hides at once.
                    Thread.Sleep(2000);
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (MindMessageNotice.shareInstance != null)
                    {
                        MindMessageNotice.shareInstance.Des.Text = "";
                        MindMessageNotice.shareInstance.Hide();
                    }
                }));
            });
        }
        public static Window ShowInfo(string info, string message)
        {
            // Each call builds a new window apart from the shared instance, and returns it so the
            // caller can close it.
            var window = new MindMessageNotice { Des = { Text = message } };
            window.Show();
            return window;
        }
    }
}
