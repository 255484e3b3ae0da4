/*
 * Controls one named Windows service through a ServiceController so callers can stop, start or
 * restart it and later return it to the state it had when last observed. The constructor records
 * whether the service was running, and Resume and SetInitialState use that flag to choose an
 * action. Each public operation takes a lock on the instance, checks status through ServiceExists,
 * IsRunning and IsStopped, and hands the work to doStop or doStart. Those two methods refresh the
 * controller, wait up to 15 seconds on pending states, and log failures instead of rethrowing
 * them. If a stop stalls, processes with the configured name are killed.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceProcess;

namespace IXVEVO.Utility
{
	/// <summary>
	/// This class helps turn windows services on and off.
	/// </summary>
	public class WindowsServiceManager
	{
		protected string m_ServiceName = null;
		/// <summary>
		/// Holds the process name that doKill targets when a stop stalls. When it is null or empty,
		/// a stalled stop raises HPException inside doStop, which that method then logs.
		/// </summary>
		private string m_ProcessName = null;

		private ServiceController m_Service = null;
		/// <summary>
		/// Written only by RefreshInitialState, and only while the service exists. A service
		/// missing at construction leaves it false.
		/// </summary>
		private bool m_InitialStateRunning = false;
		
		private readonly string m_ClassName = null;

		private WindowsServiceManager()
		{
		}
		/// <summary>
		/// Create constructor.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="process"></param>
		public WindowsServiceManager(string name, string process)
		{
			m_ServiceName = name;
			m_Service = new ServiceController(m_ServiceName);

			m_ClassName = this.GetType().Name;
			m_ProcessName = process;

			RefreshInitialState();

			if(!this.ServiceExists)
			{
				LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Note, No Windows Service registered for: '" + m_ServiceName + "'");
			}
		}
		/// <summary>
		/// Reading Status after Refresh throws when the service is not installed, and any exception
		/// counts as "not existing". This Refresh also keeps the later status reads in IsRunning
		/// and IsStopped current.
		/// </summary>
		public bool ServiceExists
		{
			get
			{
				bool exists = false;

				try
				{
					m_Service.Refresh();
					ServiceControllerStatus status = m_Service.Status;
					exists = true;
				}
				catch
				{
				}

				return exists;
			}
		}

		public bool IsRunning
		{
			get
			{
				bool isRunning = false;

				// Pending and paused states leave both IsRunning and IsStopped false. Start
				// therefore refuses a service in StopPending, for example.
				if(ServiceExists)
				{
					try
					{
						ServiceControllerStatus status = m_Service.Status;
						if(status == ServiceControllerStatus.Running)
						{
							isRunning = true;
						}
					}
					catch
					{
						isRunning = false;
					}
				}

				return isRunning;
			}
		}

		public bool IsStopped
		{
			get
			{
				bool isStopped = false;

				if(ServiceExists)
				{
					try
					{
						ServiceControllerStatus status = m_Service.Status;
						if(status == ServiceControllerStatus.Stopped)
						{
							isStopped = true;
						}
					}
					catch
					{
						isStopped = false;
					}
				}

				return isStopped;
			}
		}

		/// <summary>
		/// Stop the service.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033", Justification="This class is not designed for super inheritence.")]
		public virtual void Stop()
		{
			// Locking the instance serializes Stop, Start, Resume and SetInitialState on the same
			// manager.
			lock(this)
			{
				if(this.IsStopped)
				{
					LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Windows Service already stoppped: '" + m_ServiceName + "'");
				}
				else
				{
					LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Stopping Windows Service: '" + m_ServiceName + "'");
					doStop();
				}
			}
		}

		/// <summary>
		/// Start the service.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033", Justification="This class is not designed for super inheritence.")]
		public virtual void Start()
		{
			lock (this)
			{
				if(this.IsStopped)
				{
					LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Starting Windows Service: '" + m_ServiceName + "'");
					doStart();
				}
				else
				{
					LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Cannot start Windows Service, it is not in a stopped state: '" + m_ServiceName + "'");
				}
			} 
		}

		/// <summary>
		/// Restart the service.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033", Justification="This class is not designed for super inheritence.")]
		public virtual void Restart()
		{
			// Stop and Start each take the lock separately, so another thread can act between
			// them.
			Stop();
			Start();
		}

		/// <summary>
		/// Resume the server.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033", Justification="This class is not designed for super inheritence.")]
		public virtual void Resume()
		{
			lock(this)
			{
				// Resume does nothing, not even log, unless the service was running at the last
				// RefreshInitialState.
				if(ServiceExists && m_InitialStateRunning)
				{
					if(IsStopped)
					{
						LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Resuming Windows Service: '" + m_ServiceName + "'");
						doStart();
					}
					else
					{
						LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Service already 'resumed' (running): '" + m_ServiceName + "'");
					}
				}
			} 
		}

		/// <summary>
		/// Reinit the class.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033", Justification="This class is not designed for super inheritence.")]
		public virtual void SetInitialState()
		{
			lock (this)
			{
				if(ServiceExists)
				{
					// Starts the service if it was running and is now stopped. Stops it if it was
					// not running and is now in any non-stopped state.
					if(m_InitialStateRunning)
					{
						if(IsStopped)
						{
							LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Setting initial state of Windows Service back to 'running': '" + m_ServiceName + "'");
							doStart();
						}
						else
						{
							LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Windows Service already in initial 'running' state: '" + m_ServiceName + "'");
						}
					}
					else
					{
						if(IsStopped)
						{
							LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Windows Service already in initial 'stopped' state: '" + m_ServiceName + "'");
						}
						else
						{
							LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Setting initial state of Windows Service back to 'stopped': '" + m_ServiceName + "'");
							doStop();
						}
					}
				}
			} 
		}

		public virtual void RefreshInitialState()
		{
			// RefreshInitialState runs without the lock. If the service is missing, the flag keeps
			// its previous value.
			if(ServiceExists)
			{
				m_InitialStateRunning = this.IsRunning;
			}
		}

		public virtual void SetupAutoRestart(TimeSpan resetTime, TimeSpan restartDelay)
		{
			string scCommand = Path.Combine(System.Environment.SystemDirectory, @"sc.exe"); 
			// The reset period is given in seconds and the restart delay in milliseconds. For
			// example, one day and one minute give "failure \"Svc\" reset= 86400 actions=
			// restart/60000". The process is awaited for up to 15 seconds, and its exit code is
			// not read.
			string scArgument = string.Format("failure \"{0}\" reset= {1} actions= restart/{2}", m_ServiceName, (long)resetTime.TotalSeconds, (long)restartDelay.TotalMilliseconds);

			Process p = new Process();
			p.StartInfo = new ProcessStartInfo(scCommand, scArgument);
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardOutput = false;
			p.StartInfo.CreateNoWindow = true;
			p.Start();
			p.WaitForExit(15000);
			p.Dispose();
		}

		#region Private Methods
		protected void doStop()
		{
			try
			{
				// After m_Service.Stop, the method calls itself again to re-read status. That
				// second pass lands in the Stopped or StopPending branch.
				m_Service.Refresh();
				ServiceControllerStatus status = m_Service.Status;
				if(status == ServiceControllerStatus.Stopped)
				{
					// nothing more to do
					return;
				}
				else if(status == ServiceControllerStatus.StopPending)
				{
					// wait until we're in a stopped state
					try 
					{
						// WaitForStatus throws after 15 seconds. The catch then forces
						// StopPending, so the check below sends control to the kill path.
						m_Service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15));
						m_Service.Refresh();
						status = m_Service.Status;
					}
					catch
					{
						// The wait did not finish in 15 seconds, Kill service if it is
						// still running

						status = ServiceControllerStatus.StopPending;
					}

					if(status != ServiceControllerStatus.Stopped)
					{
						if(string.IsNullOrEmpty(m_ProcessName))
						{
							// This exception, and any exception thrown by doKill, is caught by the
							// outer catch and only logged.
							throw new HPException("Service failed to stop in 15 seconds");
						}
						doKill(m_ProcessName);
					}
					return;
				}
				else
				{
					m_Service.Stop();
					doStop();
					return;
				}
			}
			catch(Exception ex)
			{
				// Every failure is logged at Error and swallowed, so the caller gets no signal
				// that the stop failed.
				LogManager.Log(LoggingLevel.Error, string.Format("{0}: Unable to stop {1}", m_ClassName, m_ServiceName), ex);
				return;
			}
		}

		protected void doStart()
		{
			try
			{
				m_Service.Refresh();
				ServiceControllerStatus status = m_Service.Status;
				if(status == ServiceControllerStatus.Running)
				{
					// nothing more to do
					return;
				}
				else if(status == ServiceControllerStatus.StartPending)
				{
					// wait until we're in a running state
					m_Service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(15));
					return;
				}
				else
				{
					// After m_Service.Start, the method calls itself again so that a StartPending
					// status is waited on.
					m_Service.Start();
					doStart();
					return;
				}
			}
			catch(Exception ex)
			{
				LogManager.Log(LoggingLevel.Error, string.Format("{0}: Unable to start {1}", m_ClassName, m_ServiceName), ex);
			}
		}

		[SuppressMessage("Microsoft.Security", "CA2116", Justification="Code Reviewed")]
		private void doKill(string processName)
		{
			LogManager.Log(LoggingLevel.Informational, m_ClassName + ": Killing Process: '" + processName + "'");
			// Kills every process with this name, one at a time. If one is still alive after 15
			// seconds, the method throws, and any remaining matches are left untouched.
			Process[] processes = Process.GetProcessesByName(processName);

			foreach(Process process in processes)
			{
				process.Kill();
				process.WaitForExit(15000);
				
				if(!process.HasExited)
				{
					throw new HPException("Failed to Kill Process in 15 seconds");
				}
				process.Dispose();
			}
		}
		#endregion Private Methods
	}
}
