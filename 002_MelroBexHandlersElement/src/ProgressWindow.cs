namespace MelroBex
{
    // The core reports its progress through these four; the constructor hands them to the core.
    public abstract class ProgressWindow
    {
        protected ProgressWindow()
        {
            SolveriaCommon.RegisterProgressWindow(Show, Hide, NewPhase, SetValue);
        }

        protected abstract int Show(string aTitle, int aPhases);

        protected abstract int Hide();

        protected abstract int NewPhase(string aPhaseTitle);

        protected abstract bool SetValue(double aValue, double aMinValue, double aMaxValue);
    }
}
