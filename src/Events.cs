/*
 * Overridable progress hooks: only SetMaximum does anything here, keeping the limit in m_maximum
 * for subclasses.
 */
using DbUpdate;

namespace DbUpdate
{
    public class Events
    {
        protected int m_maximum;
        public virtual void SetMaximum(int maximum)
        {
            m_maximum = maximum;
        }
        public virtual void IncreaseProgress()
        {
        }

        public virtual void DoEvents()
        {

        }
    }
}
