namespace IXVEVO.Utility {
   using System;
   using System.Collections;
   using System.Reflection;
   using System.Threading;

   /// <summary>
   /// This class is used to implement safe events (see Event Patterns, Pre-emptive Multi-threaded Programming).
   /// </summary>
   public class SafeEvent {
      // ------------------------- instance fields --------------------------
      string m_Name;
      ArrayList m_DelegateList;
      bool m_RaiseAsynchronous;
      object m_RaiseLock = new object(); // keeps raises one at a time without holding up Add and Remove

      // ------------------------- constructor(s) --------------------------
      public SafeEvent(string name) {
         m_Name = name;
         m_DelegateList = new ArrayList();
         m_RaiseAsynchronous = false;
      }

      // ------------------------- public method(s) --------------------------
      /// <summary>
      /// Add a delegate to the subscribers list.
      /// </summary>
      /// <param name="del">The delegate to add to the subscribers list.</param>
      public void Add(Delegate del) {
         lock (this) {
            // Duplicates are kept, so a delegate added twice runs twice per raise, and Remove
            // drops only one occurrence.
            m_DelegateList.Add(del);
         }
      }

      /// <summary>
      /// Remove a delegate from the subscribers list.
      /// </summary>
      /// <param name="del">The delegate to remove from the subscribers list.</param>
      public void Remove(Delegate del) {
         lock (this) {
            m_DelegateList.Remove(del);
         }
      }

      /// <summary>
      /// Remove all delegates.
      /// </summary>
      public void Clear() {
         lock (this) {
            m_DelegateList.Clear();
         }
      }

      /// <summary>
      /// Raise the <c>Event</c>.
      /// </summary>
      /// <param name="sender">The sender object.</param>
      /// <param name="args">The argument for the event call.</param>
      /// <remarks>
      /// This method will go through the subscriber list, call each delegate and handle any exceptions that occur.
      /// If an exception occurs in one of the delegates, the delegate is removed from the subscribers list.
      /// </remarks>
      public void Raise(object sender, EventArgs args) {
         object[] param = { sender, args };
         // When asynchronous, Raise returns before any handler runs. In either mode, handler
         // exceptions never reach the caller.
         if (m_RaiseAsynchronous) {
            ThreadPool.QueueUserWorkItem(new WaitCallback(DoRaise), param);
         }
         else {
            DoRaise(param);
         }
      }

      // ------------------------- private method(s) --------------------------
      private void DoRaise(object param) {
         lock (m_RaiseLock) {
            ArrayList delegateList;
            lock (this) {
               // Handlers run from this copy, so they may Add or Remove during a raise. A delegate
               // removed after the copy is taken still runs this time.
               delegateList = (ArrayList)m_DelegateList.Clone();
            }
            foreach (Delegate del in delegateList) {
               try {
                  del.DynamicInvoke((object[])param);
               }
               catch (Exception e) {
                  // DynamicInvoke wraps a handler's own exception in TargetInvocationException;
                  // unwrapping it logs the handler's exception rather than the wrapper.
                  if (e is TargetInvocationException) {
                     e = e.InnerException;
                  }
                  // A failing handler is dropped after its first exception and is not called on
                  // later raises.
                  Remove(del);
                  LogManager.Log(LoggingLevel.Warning, string.Format("{0}: Event handler {1}.{2}() threw an exception. Handler was removed.", m_Name, del.Method.DeclaringType.Name, del.Method.Name), e);
                  Console.WriteLine("{0}: Event handler {1}.{2}() threw exception '{3}'. Handler was removed.", m_Name, del.Method.DeclaringType.Name, del.Method.Name, e.Message);
               }
            }
         }
      }

      // ------------------------- public properties --------------------------

      /// <summary>
      /// Gets a copy of the list of subscribers.
      /// </summary>
      public IList Delegates {
         // This is a copy, so callers cannot change the subscribers through it.
         get { lock (this) { return (IList)m_DelegateList.Clone(); } }
      }
      public bool RaiseAsynchronous {
         get { return m_RaiseAsynchronous; }
         set { m_RaiseAsynchronous = value; }
      }
   }
}
