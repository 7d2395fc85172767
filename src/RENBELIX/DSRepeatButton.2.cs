using System;
using System.Windows.Forms;

namespace EvveRo.RENBELIX
{
    //********************************************************************
    //  A button control class that generates a repeated click event when
    //  you hold the mouse button down. You have the option to change the 
    //  delay time after MouseDown, and the delay between repeats.
    //********************************************************************
    public class DSRepeatButton : Button
    {
        /// <summary>
        /// Ticks on the UI thread, so PerformClick runs where the control lives.
        /// </summary>
        private System.Windows.Forms.Timer m_timer;

        private bool down;
        /// <summary>
        /// Set by the first repeat of a press so the click that comes with the release can be told
        /// apart from a short press.
        /// </summary>
        private bool once;

        //=============================================
        // Constructor - create a Timer, set the 
        // initial properties of the control, and 
        // register the event handlers.
        //=============================================
        public DSRepeatButton()
        {
            this.MouseUp += new MouseEventHandler(RepeatButton_MouseUp);
            this.MouseDown += new MouseEventHandler(RepeatButton_MouseDown);

            m_timer = new System.Windows.Forms.Timer();
            m_timer.Tick += new EventHandler(TimerProcess);
            m_timer.Enabled = false;
        }

        //===================================================================
        //  The MouseDown event starts the timer and enables the control to
        //  respond to processing events
        //===================================================================
        void RepeatButton_MouseDown(object sender, MouseEventArgs e)
        {
            // Each press starts with no repeats, so a quick tap still clicks normally.
            once = false;
            // The interval is read only here, so a new InitialDelay takes effect on the next
            // press.
            m_timer.Interval = m_initdelay;
            m_timer.Enabled = true;
            down = true;
        }

        //==============================================================
        //  MouseUp disables processing the event which then allows the
        //  control to respond to normal OnClick behavior
        //==============================================================
        private void RepeatButton_MouseUp(object sender, MouseEventArgs e)
        {
            m_timer.Enabled = false;
            down = false;
        }

        //=====================================================================
        //  Timer kicks in at the end of the initial delay after the MouseDown
        //  message, and disables the normal OnClick behavior, and sets the
        //  timer delay to the repeat value before doing the click event.
        //=====================================================================  
        private void TimerProcess(object o1, EventArgs e1)
        {
            // The first tick switches to the repeat rate, so later ticks come every RepeatDelay
            // ms, e.g. 500 then 100, 100, 100.
            m_timer.Interval = m_repdelay;
            if (down)
            {
                once = true;
                PerformClick();
            }
        }


        //=================================================================
        //  This executes the normal OnClick behavior if the MouseUp event
        //  was not triggered. The timer will no longer be enabled at that 
        //  time and therefore, the event will perpetuate.
        //=================================================================
        protected override void OnClick(EventArgs e)
        {
            // Passes the click on if no tick has fired during this press, or while the button is
            // still held; once set with down cleared drops it.
            if (!once || down)
                base.OnClick(e);
        }

        //========================================================
        //  Properties 
        //========================================================
        public int InitialDelay
        {
            get
            {
                return m_initdelay;
            }
            set
            {
                // Values below 100 ms are raised to 100, e.g. 20 becomes 100.
                m_initdelay = value;
                if (m_initdelay < 100)
                    m_initdelay = 100;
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
                if (m_repdelay < 100)
                    m_repdelay = 100;
            }
        }

        /// <summary>
        /// Defaults are in ms and already meet the 100 ms floor the setters enforce.
        /// </summary>
        private int m_initdelay = 500;
        private int m_repdelay = 100;
    }
}
