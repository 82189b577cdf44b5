/*
 * Maps the MelroBex progress callbacks onto a Solveria ProgressForm that shows a 0–100 percentage.
 * Show only records the caption and the phase count. The first NewPhase creates the form, and
 * later phases retitle and reset it. Hide and Close close the form and drop the reference, so a
 * later phase starts a new form.
 */
namespace Solveria.Addon
{
    class ProgressWindow : MelroBex.ProgressWindow
    {
        #region Events
        public Solveria.Common.ProgressForm ProgressForm { get; set; }

        protected override int Hide()
        {
            if (ProgressForm != null)
            {
                ProgressForm.CloseForm();
                ProgressForm = null;
            }
            return 0;
        }

        public void Close()
        {
            Hide();
        }

        protected override int NewPhase(string aPhaseTitle)
        {
            currentPhase++;

            var title = aPhaseTitle + " {0}%";

            if (ProgressForm != null)
            {
                ProgressForm.Format = title;
                ProgressForm.SetValue(0, 100);
            }
            else
            {
                ProgressForm = new Common.ProgressForm(title, 100, caption, false); // Don't allow to cancel generation
            }
            
            return 0;
        }

        protected override bool SetValue(double aValue, double aMinValue, double aMaxValue)
        {
            // Values that arrive before the first phase are dropped, but the method still reports
            // true.
            if (ProgressForm == null)
            {
                return true;
            }
            
            // The value is mapped to a percentage of its range and clamped: 30 in the range 20..70
            // gives 20.
            int value = (int)(100 * (aValue - aMinValue) / (aMaxValue - aMinValue));
            if (value < 0)
            {
                value = 0;
            }
            else if (value > 100)
            {
                value = 100;
            }

            ProgressForm.SetValue(value, false);

            return true;
        }

        string caption;
        int phases;
        int currentPhase;

        protected override int Show(string aTitle, int aPhases)
        {
            caption = aTitle;

            phases = aPhases;
            currentPhase = 0;

            return 0;
        }
        #endregion
    }
}
