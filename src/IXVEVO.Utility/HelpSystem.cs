using System;

namespace IXVEVO.Utility
{
    public class HelpSystem
    {
        /// <summary>
        /// The static event holds every handler's target until it is removed.
        /// </summary>
        private static event HelpInvokedEventHandler m_helpInvokedEvent;

        /// <summary>
        /// Invokes the help event to launch help from a native item.
        /// </summary>
        /// <param name="keyword"></param>
        public static void InvokeHelp(string keyword)
        {
            if (m_helpInvokedEvent != null)
            {
                // Handlers never see an empty or null keyword. Such requests are only logged, and
                // only when a handler exists.
                if (!String.IsNullOrEmpty(keyword))
                    m_helpInvokedEvent(new HelpInvokedEventArgs(keyword));
                else
                {
                    String strError = "Attempted to launch help with an empty or null keyword";
                    LogManager.Log(strError);
                }
            }
        }

        /// <summary>
        /// Help event to launch help from a native element.
        /// </summary>
        public static event HelpInvokedEventHandler HelpInvoked
        {
            add { m_helpInvokedEvent += value; }
            remove { m_helpInvokedEvent -= value; }
        }
    }

    /// <summary>
    /// Handles a request to show help for a keyword.
    /// </summary>
    public delegate void HelpInvokedEventHandler(HelpInvokedEventArgs e);

    /// <summary>
    /// Event arguements for a HelpInvokedEvent
    /// </summary>
    public class HelpInvokedEventArgs : EventArgs
    {
        string m_keyword;

        protected HelpInvokedEventArgs()
        {
        }

        public HelpInvokedEventArgs(string helpKeyword)
        {
            m_keyword = helpKeyword;
        }

        public string HelpKeyword
        {
            get { return m_keyword; }
            set { m_keyword = value; }
        }
    }
}
