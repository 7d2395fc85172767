/*
 * Turns a button into one that keeps clicking while the mouse is held down. Mouse down starts a
 * timer with the initial delay. Each tick switches the timer to the repeat delay and, while the
 * button is still held, raises a click. With the defaults, the first repeat comes after 500 ms and
 * the next ones every 100 ms.
 */
using System.Windows.Forms;

namespace EvveRo.RENBELIX
{
    public class DSRepeatButton : Button
    {
        private Timer m_timer;
        private bool down;
        /// <summary>
        /// This is set once a repeat has fired during the current press, and cleared on the next
        /// mouse down.
        /// </summary>
        private bool once;

        private int m_initdelay = 500;
        private int m_repdelay = 100;

        public DSRepeatButton()
        {
            MouseUp += RepeatButton_MouseUp;
            MouseDown += RepeatButton_MouseDown;
            m_timer = new Timer();
            m_timer.Tick += TimerProcess;
            m_timer.Enabled = false;
        }

        private void TimerProcess(object o1, System.EventArgs e1)
        {
            // Only the first tick uses the initial delay; every tick after it uses the repeat
            // delay.
            m_timer.Interval = m_repdelay;
            if (down)
            {
                once = true;
                PerformClick();
            }
        }

        protected override void OnClick(System.EventArgs e)
        {
            // Drops a click that arrives after a repeat has fired and the button is no longer
            // held, so releasing does not add one extra click.
            if (!once || down)
            {
                base.OnClick(e);
            }
        }

        private void RepeatButton_MouseDown(object sender, MouseEventArgs e)
        {
            m_timer.Interval = m_initdelay;
            m_timer.Enabled = true;
            once = false;
            down = true;
        }

        private void RepeatButton_MouseUp(object sender, MouseEventArgs e)
        {
            // Stops the ticks, and a tick can no longer click because down is false.
            m_timer.Enabled = false;
            down = false;
        }

        public int InitialDelay
        {
            get
            {
                return m_initdelay;
            }
            set
            {
                m_initdelay = value;
                // Values below 100 are raised to 100, so 50 becomes 100, the same as RepeatDelay.
                if (m_initdelay < 100) { m_initdelay = 100; }
            }
        }

        public int RepeatDelay
        {
            get
            {
                return m_repdelay;
            }
            set
            {
                m_repdelay = value;
                if (m_repdelay < 100) { m_repdelay = 100; }
            }
        }
    }
}
