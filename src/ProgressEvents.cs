using System.Windows.Forms;

namespace DbUpdate
{
	/// <summary>
	/// Reports progress on the update dialog's bar, and keeps the window painting while a long
	/// merge runs.
	/// </summary>
	public class ProgressEvents : Events
	{
		protected ProgressBar m_progressBar;

		public ProgressEvents(ProgressBar progressBar)
		{
			m_progressBar = progressBar;
		}

		public override void SetMaximum(int maximum)
		{
			base.SetMaximum(maximum);
			m_progressBar.Maximum = maximum;
			m_progressBar.Value = 0;
		}

		public override void IncreaseProgress()
		{
			m_progressBar.PerformStep();
		}

		public override void DoEvents()
		{
			Application.DoEvents();
		}
	}
}
