/*
 * Exposes the scheduled-report settings and actions to COM callers through ICOMLink, and runs
 * startup housekeeping when the object is constructed. Construction checks the runtime, then
 * either creates the scheduled-reports file or purges reports whose report pack path is empty,
 * then builds a license key manager for each installed pack and launches rcsvcmon.exe. A caller
 * walks the reports with MoveFirstScheduledScan and then MoveNextScheduledScan, reads or changes
 * the current report with GetValue, GetDateValue and SetDateValue, and persists it with
 * SaveSettings; all of these share one cursor held in m_schedSettings. Loading, saving and
 * removing first try to take a named mutex whose name comes from the GlobalMutex framework
 * setting, and SendMessage dispatches generate, remove and UI-refresh requests.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Principal;
using GfiLogging;
using reporterCRMI;
using PropertiesInfo;

namespace COMLink
{
    /// <summary>
    /// Interface IComLink abstracts COMLink methods
    /// </summary>
    [Guid("8713F706-34BB-4acf-8A29-CEC7730F7AEB")]
    public interface ICOMLink
    {
        /// <summary>
        /// Loads the scheduled-reports file, positions on its first report and returns that
        /// report's id. Returns null when there is no report or on failure, and an empty string
        /// when the runtime check failed at construction.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string MoveFirstScheduledScan();

        /// <summary>
        /// Advances the cursor set by MoveFirstScheduledScan and returns the next id, or null at
        /// the end or when no scan was started.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string MoveNextScheduledScan();

        /// <summary>
        /// Reads a named property of the report under the shared cursor.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetValue([In, MarshalAs(UnmanagedType.BStr)]string strProperty);        

        /// <summary>
        /// Reads a property as a number parsed with en-US rules, and gives 0 on any failure.
        /// </summary>
        double GetDateValue([In, MarshalAs(UnmanagedType.BStr)]string strProperty);

        /// <summary>
        /// Stores a number as en-US text in the report under the cursor; the change stays in memory
        /// until SaveSettings.
        /// </summary>
        void SetDateValue( [In, MarshalAs(UnmanagedType.BStr)]string strProperty,
                            double dblNewDate);

        /// <summary>
        /// Dispatches on strMessage. strApplication and strCategory are used only for report
        /// generation, while strReport carries the schedule id.
        /// </summary>
        void SendMessage(   [In, MarshalAs(UnmanagedType.BStr)]string strMessage,
                            [In, MarshalAs(UnmanagedType.BStr)]string strApplication,
                            [In, MarshalAs(UnmanagedType.BStr)]string strCategory,
                            [In, MarshalAs(UnmanagedType.BStr)]string strReport);

        void SaveSettings();

        /// <summary>
        /// Rereads the scheduled-reports file, replacing the settings object that the cursor
        /// methods use.
        /// </summary>
        void Reload();
    }

    /// <summary>
    /// COMLink Object
    /// </summary>
    [Guid("FD2078D1-5D84-489b-8FDD-51CABD668EBA")]
    public class COMLink : ICOMLink
    {
        #region Member Fields

        /// <summary>
        /// the ScheduleSettings 
        /// </summary>
        private ScheduleSettings                m_schedSettings        = null;
        
        /// <summary>
        /// the scheduled reports file
        /// </summary>
        private string                          m_strConfigFile        = Config.ScheduledReportsFile;
    
        /// <summary>
        /// Passed to each report worker created by GenerateReport; stays null if the runtime check
        /// fails.
        /// </summary>
        private SchedulingActivityLog           m_saLog                = null;

        /// <summary>
        /// Set of schedule ids whose report is being generated; only the keys matter and the values
        /// are empty strings. Guarded by lock(this), and null when construction stopped at the
        /// runtime check.
        /// </summary>
        private Hashtable                       m_hRunningSchedules    = null;

        /// <summary>
        /// Cleared by the constructor when the runtime check fails. Only MoveFirstScheduledScan
        /// consults it, returning an empty string instead of loading the file.
        /// </summary>
        private bool                            m_bIsSupportedRuntimeInstalled = true;

        #endregion

        /// <summary>
        /// Hashtable.Remove does nothing for an id that is not present, so removing an id twice has
        /// no further effect.
        /// </summary>
        public void RemoveRunningScheduledReport(string sSchedId)
        {
            lock(this)
            {
                m_hRunningSchedules.Remove(sSchedId);
            }
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException for an id already present. The lock is on this
        /// object, so any other code locking the same COMLink instance is serialized with these
        /// three methods.
        /// </summary>
        public void AddRunningScheduledReport(string sSchedId)
        {
            lock(this)
            {
                m_hRunningSchedules.Add(sSchedId,"");
            }
        }

        /// <summary>
        /// The result is only a snapshot; the id may be added or removed as soon as the lock is
        /// released.
        /// </summary>
        public bool IsScheduledReportRunning(string sSchedId)
        {
            bool        bIsRunning;
            
            lock(this)
            {
                bIsRunning = m_hRunningSchedules.Contains(sSchedId);
            }
                
            return bIsRunning;
        }

        /// <summary>
        /// Removes every report whose applicationid has no report pack path and saves the file only
        /// if at least one was removed. Example with reports A (installed), B (missing) and C
        /// (installed): A advances to B; B is removed and the cursor stays on C; C advances to the
        /// end; the file is saved once.
        /// </summary>
        private void CheckUninstalledRPScheduledReports()
        {
            // find which RPs are uninstalled, find all scheduled reports
            // of these RPs and remove them
    
            bool synch = false;
            // Stays null until it is created. The finally block releases it only when synch is
            // true, so a failed or timed-out wait never reaches releaseMutex.
            MutexClass mtxClass=null;
    
            try
            {
                GFILog.LogEntry(GFILogType.FullDetails, "Scanning scheduled reports of uninstalled RPs...");

                try
                {
                    // Synchronize all RPs to avoid any possible conflicts with concurrent RP synchronization
                    GFILog.LogEntry(GFILogType.FullDetails, "Attempting to create mutex.");
                    mtxClass = new MutexClass();
                    // The mutex name is read from the GlobalMutex framework setting, so every
                    // process using that setting contends for the same named mutex.
                    FrameworkSettings mtxSettings = new FrameworkSettings("GlobalMutex");                
                    string sMtxName = mtxSettings.GetValue(0);

                    // Any result other than 1 ends the scan without touching the file.
                    if(mtxClass.createMutex(false,sMtxName)!=1)
                    {
                        GFILog.LogEntry(GFILogType.FullDetails, "Error or locked mutex");
                        return;
                    }

                    // Waits with a limit of 60000 for ownership; if ownership is not obtained, the
                    // scan is abandoned and the file is left as it is.
                    if(mtxClass.waitMutex(60000,false)==true)
                    {
                        synch=true;
                    }

                    if (synch == false)
                    {
                        GFILog.LogEntry(GFILogType.FullDetails, "Aborting synchronization process ...");
                        return;
                    }

                    GFILog.LogEntry(GFILogType.FullDetails, "Having mutex.");
                }
                catch (Exception ex)
                {
                    // An exception while setting up the mutex is logged and the scan continues
                    // without owning it. synch stays false, so nothing is released later.
                    GFILog.LogEntry(GFILogType.Error, ex.ToString());
                }

                // open the scheduler settings file:
                Framework fw = new Framework(m_strConfigFile);
                // The settings are loaded into a local object, separate from m_schedSettings, so
                // this purge does not move the COM cursor.
                ScheduleSettings settings = fw.ScheduleReports;
                if (settings == null)
                {
                    GFILog.LogEntry(GFILogType.Error, "Cannot access the scheduler file!");
                    return;
                }

                // False means the file has no reports, and the method returns without saving.
                bool moreReports = settings.MoveFirstReport();
                if (moreReports == false) // no scheduled reports found
                {
                    GFILog.LogEntry(GFILogType.FullDetails, "No scheduled reports found.");
                    return;
                }

                // loop through all scheduled reports:
                string applicationId = null;
                string id = null;
                bool removed = false;

                while (moreReports == true)
                {
                    // The check is made per applicationid; reports of an installed pack are left
                    // untouched.
                    applicationId = settings.GetProperty("applicationid");

                    // find the path to check if the RP is installed:
                    if (Config.GetReportPackPath(applicationId).Length == 0)
                    {
                        id = settings.GetProperty("id");
                        GFILog.LogEntry(GFILogType.Warning,
                            "ReportPack <{0}> not found. Removing scheduled report <{1}>...",
                            applicationId, id);

                        // remove the scheduled report:
                        settings.RemoveReport(id);
                        // Records that the in-memory settings now differ from the file on disk.
                        removed = true;

                        // the above call moves to the next report, thus we need to check if we have another report to remove 
                        moreReports = settings.GetCurrentReport();
                    }
                    else
                    {
                        moreReports = settings.MoveNextReport();
                    }
                }

                if (removed == true)
                {
                    // some reports were removed, so we need to save the configuration file
                    settings.SaveConfigFile(m_strConfigFile);
                }

                GFILog.LogEntry(GFILogType.FullDetails, "Scanning completed.");
            }
            catch (Exception x)
            {
                // Only the exception message is logged here, whereas the mutex-setup handler logs
                // the full exception text.
                GFILog.LogEntry(GFILogType.Error, x.Message);
            }
            finally
            {
                if(synch==true)
                {
                    mtxClass.releaseMutex();

                    GFILog.LogEntry(GFILogType.FullDetails, "Released the mutex.");
                }
           }
        }

        /// <summary>
        /// check the time limit of time based licenses
        /// </summary>
        private void CheckTimeLimit()
        { 
            try
            {
                // A null list means no packs are installed; an empty array simply makes the loop
                // do nothing.
                string[] reportPacks = Config.ReportPackIds;
                if (reportPacks == null)
                {
                    GFILog.LogEntry(GFILogType.FullDetails, "No reportpacks installed.");
                    return;
                }

                // One PluginConfig and one LicenseKeyManager are created per pack id, with false
                // as the manager's second argument, and nothing else is done with them here. The
                // first exception stops the loop, so later packs are skipped.
                foreach (string reportpack in reportPacks)
                {
                    GFILog.LogEntry(GFILogType.FullDetails, "Found reportpack <{0}>", reportpack); 

                    PluginConfig config = new PluginConfig(reportpack);
                    LicenseKeyManager keyMgr = new LicenseKeyManager(config, false);
                }
            }
            catch (Exception x)
            {
                GFILog.LogEntry(GFILogType.Error, x.Message);
            }         
        }

        private void StartServiceMonitor()
        { 
            try
            {
                // Starts rcsvcmon.exe by bare file name, so it is located through the usual
                // process-start search rather than a fixed path, and the method does not wait for
                // it.
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "rcsvcmon.exe";
                p.StartInfo.CreateNoWindow = false;				
				p.Start();
                // Close frees the resources of this Process component; the started program keeps
                // running.
                p.Close();
            }
            catch (Exception x)
            {
                // A start failure, such as the program not being found, is logged and does not
                // stop construction.
                GFILog.LogEntry(GFILogType.Error, x.Message);
            }        
        }


        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
		public COMLink() 
        {
            // The startup steps run in order, and an exception in any of them is logged and skips
            // the steps that follow.
            try
            {
                // On failure the method returns before m_saLog and m_hRunningSchedules are
                // created, so both stay null, as does m_schedSettings.
                if (!Config.IsSupportedRuntimeInstalled())
                {
                    GFILog.LogEntry(GFILogType.Warning, "The .NET Framework 2.0 is not installed!");
                    m_bIsSupportedRuntimeInstalled = false;
                    return;
                }

                m_saLog             = new SchedulingActivityLog();

                m_schedSettings     = null;

                // The initial capacity is 3; the table grows as more ids are added.
                m_hRunningSchedules = new Hashtable(3); 

                GFILog.LogEntry(GFILogType.FullDetails, "The Fabrikam ReportCenter service was started.");

                // check and create the file if it does not exist:
                if ((System.IO.File.Exists(m_strConfigFile) == false))
                     ScheduleSettings.CreateScheduledReportsFile();
                else
                    CheckUninstalledRPScheduledReports();

                // Runs whether the file was just created or was scanned for uninstalled packs; the
                // service monitor is started last.
                CheckTimeLimit();

                StartServiceMonitor();
            }
            catch(Exception x)
            {
                GFILog.LogEntry(GFILogType.Error,x.Message);
            }
		}

        #endregion

        #region Helper Methods

        /// <summary>
        /// Methods GenerateReport() 
        /// </summary>
        /// <param name="p_strApp"></param>
        /// <param name="p_strReportID"></param>
        /// <param name="p_strSchedID"></param>
        private void GenerateReport(string p_strApp, string p_strReportID,string p_strSchedID)
        {
            try
            {
                // A duplicate request for a schedule already in progress returns silently.
                // SendMessage performs the same check first and logs it.
                if (IsScheduledReportRunning(p_strSchedID))
                {
                    return;
                }
                
                GFILog.LogEntry(GFILogType.FullDetails, "COMLink.GenerateReport() invoked");

                // The worker receives the shared m_schedSettings object and this COMLink instance.
                ThreadClass ThreadObj = new ThreadClass(p_strApp, p_strReportID, p_strSchedID, m_schedSettings, this);
                ThreadObj.SetSchedulingActivityLog(m_saLog);

                System.Threading.Thread theThread = 
                        new System.Threading.Thread( new System.Threading.ThreadStart(ThreadObj.DoThread));
                theThread.Start();

                // Join blocks until DoThread finishes, so SendMessage does not return to the COM
                // caller until generation ends; the separate thread does not make the call
                // asynchronous.
                theThread.Join();
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Methods RemoveReport() 
        /// </summary>
        /// <param name="p_strSchedID"></param>
        private void RemoveReport(string p_strSchedID)
        {
            
            // Uses the same mutex handling as CheckUninstalledRPScheduledReports. No mutex or a
            // timed-out wait ends the method, while an exception during setup is logged and the
            // removal goes on without the mutex.
            bool synch=false;
            
            MutexClass mtxClass=null;
            try
            {
                GFILog.LogEntry(GFILogType.FullDetails, "Removing report <{0}>...", p_strSchedID);

                try
                {
                    // Synchronize all RPs to avoid any possible conflicts with concurrent RP synchronization
                    GFILog.LogEntry(GFILogType.FullDetails, "Attempting to create mutex.");
                    mtxClass = new MutexClass();
                    FrameworkSettings mtxSettings = new FrameworkSettings("GlobalMutex");
                    string sMtxName = mtxSettings.GetValue(0);

                    if(mtxClass.createMutex(false,sMtxName)!=1)
                    {
                        GFILog.LogEntry(GFILogType.FullDetails, "Error or locked mutex");
                        return;
                    }


                    if(mtxClass.waitMutex(60000,false)==true)
                    {
                        synch=true;
                    }

                    if(synch==false)
                    {
                        GFILog.LogEntry(GFILogType.FullDetails, "Aborting synchronization process ...");
                        return;
                    }

                    GFILog.LogEntry(GFILogType.FullDetails, "Having mutex.");
                }
                catch (Exception ex)
                {
                    GFILog.LogEntry(GFILogType.Error, ex.Message);
                }

                // Works on m_schedSettings, so it depends on MoveFirstScheduledScan or Reload
                // having loaded them. The file is saved at once, while the mutex is still held.
                m_schedSettings.RemoveReport( p_strSchedID );
                m_schedSettings.SaveConfigFile( m_strConfigFile );
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, ex.Message);
            }
            finally
            {
                if (synch==true)
                {
                    mtxClass.releaseMutex();

                    GFILog.LogEntry(GFILogType.FullDetails, "Released the mutex.");
                }
            }
        }

        /// <summary>
        /// Methods UpdateUI() 
        /// </summary>
        private void UpdateUI()
        {
            try
            {
                // Opens the configuration key under HKEY_LOCAL_MACHINE for writing, which needs
                // write access to that key.
                Microsoft.Win32.RegistryKey gfiRegistry = 
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey( Config.RegistryConfig, true );
                
                // An int argument is written as a REG_DWORD value of 1.
                gfiRegistry.SetValue( "UpdateScheduled", 1 );
                gfiRegistry.Close();
                
                GFILog.LogEntry(GFILogType.FullDetails,"UpdateScheduled=1");
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, ex.Message);
            }
        }
        #endregion

        #region Class Methods

        public String MoveFirstScheduledScan()
        {
            // Returns an empty string rather than null, so a caller can tell this case apart from
            // an empty schedule.
            if (!m_bIsSupportedRuntimeInstalled)
            {
                return "";
            }

            bool synch = false;

            MutexClass mtxClass=null;
            try
            {
                try
                {
                    // Synchronize all RPs to avoid any possible conflicts with concurrent RP synchronization
                    mtxClass = new MutexClass();
                    FrameworkSettings mtxSettings = new FrameworkSettings("GlobalMutex");
                    string sMtxName = mtxSettings.GetValue(0);

                    // Any result other than 1, or a wait that does not succeed, returns null
                    // without loading the file.
                    if(mtxClass.createMutex(false,sMtxName)!=1)
                    {
                        GFILog.LogEntry(GFILogType.FullDetails, "Error or locked mutex");
                        return null;
                    }

                    if(mtxClass.waitMutex(60000,false)==true)
                    {
                        synch=true;
                    }

                    if (synch==false)
                    {
                        GFILog.LogEntry(GFILogType.FullDetails, "Aborting synchronization process ...");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    // Unlike RemoveReport and CheckUninstalledRPScheduledReports, an exception
                    // during setup here aborts with null instead of continuing without the mutex.
                    GFILog.LogEntry(GFILogType.Error, ex.ToString());
                    return null;
                }

                // Each call rereads the file into a new settings object and replaces
                // m_schedSettings, so the enumeration restarts from the file's current contents.
                Framework   fw = new Framework();
                fw.SetXMLFileName(m_strConfigFile);
                
                m_schedSettings = fw.ScheduleReports;

                if (m_schedSettings == null)
                {
                    GFILog.LogEntry(GFILogType.Error, "Failed to get Settings");
                    return null;
                }

                bool moreReports = m_schedSettings.MoveFirstReport();

                // No reports gives null, the same value used for errors, so callers see both cases
                // as the end of the list.
                if (moreReports == false)
                {
                    return null;
                }

                return m_schedSettings.GetProperty("id");
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, ex.Message);
                return null;
            }
            finally
            {
                // The mutex is held only while loading and positioning; MoveNextScheduledScan and
                // the property accessors then run without it.
                if(synch==true)
                {
                    mtxClass.releaseMutex();
                }
            }
        }

        public String MoveNextScheduledScan()
        {
            try
            {
                // Null before the first successful MoveFirstScheduledScan or Reload, or after a
                // failed load.
                if (m_schedSettings == null)
                    return null;
                // Advances the same cursor that GetValue, GetDateValue and SetDateValue use, so
                // those then act on the new current report.
                bool moreReports = m_schedSettings.MoveNextReport();
                if (moreReports == false)
                {
                    return null;
                }
                return m_schedSettings.GetProperty("id");
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, ex.Message);
                return null;
            }
        }

        public string GetValue(string strProperty)
        {
            try
            {
                // Without loaded settings the result is null, the same value returned on an
                // exception.
                if (m_schedSettings == null)
                    return null;
                return m_schedSettings.GetProperty(strProperty);
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, ex.Message);
                return null;
            }
        }

        public void SendMessage(string strMessage,
                                    string strApplication,
                                    string strCategory,
                                    string strReport)
        {
            try
            {
                
                // The messages are compared case-sensitively; a null message throws and is only
                // logged, and an unknown message does nothing.
                if (strMessage.Equals("GenerateReport"))
                {
                    // The running check is repeated inside GenerateReport; two callers can both
                    // pass them, but the worker checks and adds the id under this object's lock,
                    // so only one of them generates.
                    if (IsScheduledReportRunning(strReport))
                    {
                        GFILog.LogEntry(GFILogType.FullDetails, "Scheduled report" + strReport + " being scheduled right now.");
                        return ;
                    }
                    else
                    {
                        GFILog.LogEntry(GFILogType.FullDetails, "Scheduled report" + strReport + " not being scheduled right now.");
                    }
                    
                    GFILog.LogEntry(GFILogType.FullDetails,
                                    "Message from plugin to invoke COMLink.GenerateReport() App={0},ReportID={1},ScheduleReport={2} ",
                                    strApplication, strCategory, strReport);

                    // The argument order passes strCategory as the report id and strReport as the
                    // schedule id.
                    GenerateReport( strApplication, strCategory, strReport );
                }

                // The three checks are independent ifs, but the messages are distinct strings, so
                // at most one branch runs.
                if (strMessage.Equals("RemoveReport"))
                {
                    RemoveReport(strReport);
                }

                if (strMessage.Equals("UpdateUI"))
                {
                    UpdateUI();
                }     
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, ex.Message);
            }
        }

        public void SaveSettings()
        {
            try
            {
                
                // With no loaded settings there is nothing to write, and no mutex is taken.
                if (m_schedSettings == null)
                    return;

                bool synch = false;
                MutexClass mtxClass = new MutexClass();

                try
                {
                    GFILog.LogEntry(GFILogType.FullDetails, "Attempting to create mutex.");

                    FrameworkSettings mtxSettings = new FrameworkSettings("GlobalMutex");
                    string sMtxName = mtxSettings.GetValue(0);

                    if(mtxClass.createMutex(false,sMtxName)!=1)
                    {
                        GFILog.LogEntry(GFILogType.FullDetails, "Error or locked mutex");
                        return;
                    }


                    if(mtxClass.waitMutex(60000,false)==true)
                    {
                        synch=true;
                    }

                    if (synch==false)
                    {
                        GFILog.LogEntry(GFILogType.FullDetails, "Aborting synchronization process ...");
                        return;
                    }

                    GFILog.LogEntry(GFILogType.FullDetails, "Having mutex.");
                }
                catch (Exception ex)
                {
                    GFILog.LogEntry(GFILogType.Error, ex.ToString());
                    // A setup exception here skips the save entirely, unlike RemoveReport, which
                    // continues without the mutex.
                    return;

                }
                try
                {
                    GFILog.LogEntry(GFILogType.FullDetails,"Saving scheduler xml file ... ");
                    // Writes the in-memory settings, including SetDateValue changes, to the
                    // configured file. The inner finally releases the mutex even on the early
                    // return after a failed save.
                    m_schedSettings.SaveConfigFile(m_strConfigFile);
                }
                catch (Exception ex)
                {
                    GFILog.LogEntry(GFILogType.Error, ex.Message);
                    return;
                }
                finally
                {
                    if(synch==true)
                    { 
                        mtxClass.releaseMutex();

                        GFILog.LogEntry(GFILogType.FullDetails, "Released the mutex.");
                    }
                }

            }
            catch(Exception x)
            {
                GFILog.LogEntry(GFILogType.Error,x.Message);
            }
        }

        public double GetDateValue(string strProperty)
        {
            try
            {
                if (m_schedSettings == null)
                    return 0;

                // The fixed en-US culture, with user overrides turned off, keeps a dot as the
                // decimal separator whatever the machine settings, matching SetDateValue; a
                // comma-decimal culture would read the same text differently.
                System.Globalization.CultureInfo cultureInfo =  
                    new System.Globalization.CultureInfo("en-US",false);

                return  Convert.ToDouble(m_schedSettings.GetProperty(strProperty), cultureInfo);
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, ex.Message);
                return 0;
            }
        }

        public void SetDateValue(string strProperty,double dblNewDate)
        {
            try
            {
                if (m_schedSettings == null)
                    return;

                System.Globalization.CultureInfo cultureInfo =  
                    new System.Globalization.CultureInfo("en-US",false);

                // Formats with the same culture that GetDateValue parses with, so 12.5 is stored
                // as the text 12.5 and reads back as 12.5.
                m_schedSettings.SetProperty(strProperty, dblNewDate.ToString(cultureInfo));
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, ex.Message);
                return;
            }       
        }

        #endregion

        public void Reload()
        {
            bool synch = false;
            MutexClass mtxClass = new MutexClass();

            // Same mutex pattern as the other loaders, but a setup exception falls to the outer
            // handler, so nothing is reloaded.
            try
            {
                GFILog.LogEntry(GFILogType.FullDetails, "Attempting to create mutex.");

                FrameworkSettings mtxSettings = new FrameworkSettings("GlobalMutex");
                string sMtxName = mtxSettings.GetValue(0);

                if(mtxClass.createMutex(false,sMtxName)!=1)
                {
                    GFILog.LogEntry(GFILogType.FullDetails, "Error or locked mutex");
                    return;
                }


                if(mtxClass.waitMutex(60000,false)==true)
                {
                    synch=true;
                }

                if (synch==false)
                {
                    GFILog.LogEntry(GFILogType.FullDetails, "Aborting synchronization process ...");
                    return;
                }

                GFILog.LogEntry(GFILogType.FullDetails, "Having mutex.");
                
                
                Framework fw = new Framework();
                fw.SetXMLFileName(m_strConfigFile);                
                // May assign null if the settings cannot be read; the cursor and accessor methods
                // then return null or 0 until a later load succeeds.
                m_schedSettings = fw.ScheduleReports;
            
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, ex.Message);
            }
            finally
            {
                if(synch==true)
                { 
                    mtxClass.releaseMutex();

                    GFILog.LogEntry(GFILogType.FullDetails, "Released the mutex.");
                }
            }
        }
    }
}
