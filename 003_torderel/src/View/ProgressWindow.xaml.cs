/*
 * A progress window owned by the caller's window and titled with the STR_PROGRESS text from
 * AnchorSettings; each UpdateProgress call sets the bar's range and value and the text "step /
 * steps".
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace torderel.View
{
    public partial class ProgressWindow : Window
    {
        public ProgressWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            Title = AnchorSettings.Instance.Strings["STR_PROGRESS"];
        }

        public void UpdateProgress(int step, int steps)
        {
            progressBar.Maximum = steps;
            progressBar.Value = step;
            progressText.Text = $"{step} / {steps}";
            // The work runs on the UI thread, so the window is repainted here.
            Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }
    }
}
