using System;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;

using reporterCRMI;
using AppPlugin;
using CommInterface;
using PropertiesInfo;
using LandetroLogging;

namespace COMLink
{
	public class ThreadClass
	{
		private string m_strApp;
		private string m_strReportID;
		private string m_strScheduleID;
		private string m_strConfigFile = reporterCRMI.Config.ScheduledReportsFile; 
		private COMLink m_COMLink;
		private SchedulingActivityLog m_saLog;
		private ScheduleSettings m_schedSettings;
		private reporterCRMI.Framework framework;

		public ThreadClass(string p_strApp, string p_strReportID, string p_strScheduleID, ScheduleSettings p_schedSettings, COMLink p_COMLink)
		{
			m_strApp = p_strApp;
			m_strReportID = p_strReportID;
			m_strScheduleID = p_strScheduleID;
			m_schedSettings = p_schedSettings; 
			m_COMLink = p_COMLink;
		}

		public void SetSchedulingActivityLog(SchedulingActivityLog sal)
		{
			m_saLog = sal;
		}

		/// <summary>
		/// Each message has the form "date?type?description", and messages are joined by '+'. For
		/// example, "D1?info?ok+D2?warning?late +" gives two lines.
		/// </summary>
		public void ProcessActivitySchedulingMessages(string sMessages, string sProductId)
		{
			try
			{
				lock(this)
				{
					LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Processing Activity Scheduling messages...");
					// Strips trailing spaces and '+' so the split does not yield an empty final
					// item.
					sMessages = sMessages.TrimEnd(" +".ToCharArray());
					string[] vsMessages = sMessages.Split("+".ToCharArray());
					foreach (string sMessage in vsMessages)
					{
						string[] vsLogInfo = sMessage.Split("?".ToCharArray());
						// Items without exactly three parts are dropped, so a description that
						// contains '?' is lost.
						if (vsLogInfo.Length == 3)
						{
							m_saLog.WriteLog(vsLogInfo[1], vsLogInfo[0], sProductId, vsLogInfo[2]);
						}
					}
					LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Processing of Activity Scheduling messages is complete.");
				}
			}
			catch(Exception ex)
			{
				LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, "ProcessActivitySchedulingMessages(): " + ex.Message);
			}
		}
		/// <summary>
		/// Checks the report pack's license and generates the scheduled report through the report pack's plugin.
		/// Reports whose license is invalid or expired are disabled.
		/// </summary>
		public void DoThread()
		{
			// Set only when the disable branch gets the global mutex. The finally block uses it to
			// decide the periodic save and the release.
			bool bAcquiredMutex = false; // Has the mutex been acquired?
			bool bPeriodicSaved = false; // Flag indicating that the repeating report's next date was saved
			MutexClass mutex = null;
			bool bErrorInConfigurationOccurred = false; // Flag indicating if an error occurred in any scheduled report's configuration
			bool bRemoveScheduledReport= false;  // Flag indicating that scheduled report must be removed
			bool bAddedRunning = false; // Has this run marked the schedule as running?
			PropertiesInfoPlugin propInfo = null;
			string sReportName = null;
			try 
			{
				mutex = new MutexClass();

				// Get schedule name and date
				sReportName = m_schedSettings.GetProperty("name");
				string sLang = Config.GetReportPackLanguage(m_strApp);

				ResStrings res = new ResStrings(true, sLang) ;
				res.SetModule("SchedulingActivityLog");

				// The schedule stores dates as OLE Automation doubles written with en-US
				// formatting, so they are parsed with that culture whatever the machine locale.
				double date = System.Convert.ToDouble(m_schedSettings.GetProperty("date"), new CultureInfo("en-US", false));
				DateTime dtCurrentGenerationDate = DateTime.FromOADate(date);

				LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "The current generation date retreived from the xml file is: " + dtCurrentGenerationDate.ToString(new CultureInfo("en-US", false)));

				// Guards against overlapping runs of the same schedule. The check and the add hold
				// the COMLink object's lock together, so two runs cannot both pass the check. This
				// return happens before the add, so the finally block leaves the id that the other
				// run registered.
				lock(m_COMLink)
				{
					if(m_COMLink.IsScheduledReportRunning(m_strScheduleID))//Make sure report is not already running
					{
						return;//skip this event if this report is already being generated
					}
					LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Adding report to running scheduled reports list.");
					// From here on the finally block must remove this id, or the schedule stays marked
					// running and is skipped every time.
					m_COMLink.AddRunningScheduledReport(m_strScheduleID);
					bAddedRunning = true;
				}
                
				LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, " ========================================================================================= ");
                
				// Check if associate ReportPack exists
				if(Config.GetReportPackPath(m_strApp).Length == 0)
				{
					LANDETROLog.LogEntry(LANDETROLogType.LOGINFO, "ReportPack <{0}> not found. Discarding scheduled report <{1}>...", m_strApp, sReportName);
					bRemoveScheduledReport = true;
					bErrorInConfigurationOccurred = true;
				}
				else
				{
					// Write "Generating" msg in Scheduling Activity Log
					m_saLog.WriteLog(SchedulingActivityLog.LogType.Info, m_strApp, res.GetFormatedString("IDS_StartGenerate", "\"" + sReportName + "\""));

					// Check if ReportPack has a valid license
					propInfo = new PropertiesInfoPlugin();
					((IPlugin)propInfo).PluginID = m_strApp;
					((IPlugin)propInfo).Initialize();

					// A null key manager is treated the same as an invalid key. The report is
					// disabled below, not removed.
					if(propInfo.KeyManager == null)
					{ 
						// Invalid License
						m_saLog.WriteLog(SchedulingActivityLog.LogType.Warning, m_strApp, res.GetFormatedString("IDS_InvalidKey", sReportName));
						LANDETROLog.LogEntry(LANDETROLogType.LOGINFO, "Scheduled report " + sReportName + " cannot be generated due to an invalid license key!");
						bErrorInConfigurationOccurred = true;
					}
					else
					{
                        
						// Valid evaluation and full keys fall through to generation. A status not
						// listed here also generates.
						switch(propInfo.KeyManager.LicenseKeyStatus)
						{
							case  LicenseKeyManager.KeyStatus.Invalid:
							{  // Invalid License
								m_saLog.WriteLog(SchedulingActivityLog.LogType.Warning, m_strApp, res.GetFormatedString("IDS_InvalidKey", "\"" + sReportName + "\""));
								LANDETROLog.LogEntry(LANDETROLogType.LOGINFO, "Scheduled report \"" + sReportName + "\" cannot be generated due to an invalid license key!");
								bErrorInConfigurationOccurred = true;
								break;
							}
							case  LicenseKeyManager.KeyStatus.Expired:
							{  // Expired License
								m_saLog.WriteLog(SchedulingActivityLog.LogType.Warning, m_strApp, res.GetFormatedString("IDS_ExpiredKey", "\"" + sReportName + "\""));
								LANDETROLog.LogEntry(LANDETROLogType.LOGINFO, "Scheduled report \"" + sReportName + "\" cannot be generated due to an expired evaluation key!");
								bErrorInConfigurationOccurred = true;
								break;
							}
							case  LicenseKeyManager.KeyStatus.ValidKeyEval:
							{  // Evaluation License
								LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Scheduled report \"" + sReportName + "\" can be generated: ReportPack has a valid non-expired evaluation key.");
								break;
							}
							case  LicenseKeyManager.KeyStatus.ValidKeyFull:
							{  // Full License
								LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Scheduled report \"" + sReportName + "\" can be genereated: ReportPack has a valid license key.");
								break;
							}
						}
					}
				}

				// Can't generate scheduled report due to incorrect license
				/////////////////////////////////////////////////////////////////////////////////
				if (bErrorInConfigurationOccurred)
				{
					// A missing report pack causes removal from the schedule list. A license
					// failure only disables the report, so it can run again once the report is
					// re-enabled.
					if (bRemoveScheduledReport)
					{
						// Remove report from ScheduledReports list if it was a ReportPack associated to it wasn't found
						m_COMLink.SendMessage("RemoveReport", null, null, m_strScheduleID);
						// Update scheduled reports tree in ReportUI
						m_COMLink.SendMessage("UpdateUI", null, null, null);
					}
					else 
					{
						//Make changes to the settings
						//Turn the report off since the app has no license
						//This is the only option in order to prevent the report generate loop.
						// Acquire mutex
						try
						{
							LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Attempting to create mutex.");
							FrameworkSettings settings = new FrameworkSettings("GlobalMutex");
							string sMtxName = settings.GetValue(0);

							// Only a result of 1 proceeds. Any other value leaves the report
							// enabled, so it will be retried.
							if (mutex.createMutex(false, sMtxName) != 1)
							{
								LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Error or locked mutex");
								return;
							}

							// Waits up to 60 seconds. On timeout the report is neither disabled
							// nor saved.
							if(mutex.waitMutex(60000, false))//Having received ownership signal from createMutex
							{
								bAcquiredMutex = true;
							}

							if (!bAcquiredMutex)
							{
								LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Aborting synchronization process ...");
								return;
							}
							LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Having mutex.");
						}
						catch (Exception genEx)
						{
							LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, genEx.Message);
						} // end try

						// Reached also when the mutex code threw, because the catch above only
						// logs. In that case the file is written without holding the mutex.
						m_schedSettings.SetProperty("enabled","False");
                        
						// Write changes to the schedule.xml file
						m_schedSettings.SaveConfigFile(m_strConfigFile); 
						LANDETROLog.LogEntry(LANDETROLogType.LOGINFO, "Scheduler file saved.");

						// Write message in Scheduling Activity Log
						m_saLog.WriteLog(SchedulingActivityLog.LogType.Warning, m_strApp, res.GetFormatedString("IDS_DisablingScheduled", "\"" + sReportName + "\""));

						LANDETROLog.LogEntry(LANDETROLogType.LOGINFO, "Scheduled report \"" + sReportName + "\" was disabled due to an expired or invalid license key!");
					}
					return;
				}
				
				//Retrieve the report pack's plugin configuration
				PluginConfig pluginCfg = new reporterCRMI.PluginConfig(m_strApp);

				framework = new Framework();
				framework.SetXMLFileName(pluginCfg.PluginFramework);
                
				FxTool tool = framework.MainPlugin;
				// Narrows the tree to the node for this report pack before searching for the
				// report id beneath it.
				tool = tool.FindTool(m_strApp); 

				//Get the child tool with the id = m_strReportID
				FxTool aPlugin = GetAppPlugin(tool, m_strReportID);
				if(aPlugin == null)//plugin not found
				{
					LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, "The scheduled report plugin was not found in main config file.");
					return;
				}
                
				string sReportId = aPlugin.GetProperty("id");
				string sDllPath = aPlugin.GetProperty("dll");//the name of the dll
				LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Loading scheduled report's plugin file: {0}" , sDllPath);
                
				// Loads the report DLL from the pack's plugin folder. Every public, non-abstract
				// type that implements IPlugin gets instantiated and run, so a DLL with several
				// such types generates several times.
				Assembly a = Assembly.LoadFrom(pluginCfg.PluginFolder + "\\" + sDllPath);
				bool bLoadedOk = false;
				foreach(Type t in a.GetTypes())
				{
					if (t.IsPublic)
					{
						if ( !t.IsAbstract )
						{
							Type i = t.GetInterface("CommInterface.IPlugin", true);
							if (i != null)
							{
								LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "plugintype = " + t.ToString());
								// The cast fails with an exception if the type implements IPlugin
								// but is not an AppPlugIn. The outer catch then ends the whole
								// run.
								AppPlugin.AppPlugIn plugin = (AppPlugin.AppPlugIn)Activator.CreateInstance(a.GetType(t.ToString()));
								if (plugin != null)
								{
									bLoadedOk = true;
									object[] pars = new object[7];
									pars[0] = m_strScheduleID; 
									pars[1] = m_strConfigFile;

									// Get schedule report name
									m_schedSettings.MoveToReport(m_strScheduleID);
									string sReportName2 = m_schedSettings.GetProperty("reportname");
									pars[2] = sReportName2; 
									pars[3] = propInfo;
									pars[4] = res;
									pars[5] = plugin.m_sDataFile;
									pars[6] = plugin.m_sConfigFile;
									plugin.m_strItemId = m_strScheduleID;
									LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "GenerateScheduledReport Report={0},ConfigFile={1},ReportName={2}, Filter file={3}, Config file={4}", m_strScheduleID, m_strConfigFile, sReportName2, plugin.m_sDataFile, plugin.m_sConfigFile);

									// Write "Generating" msg in Scheduling Activity Log
									m_saLog.WriteLog(SchedulingActivityLog.LogType.Info, m_strApp, res.GetFormatedString("IDS_Generating", "\"" + sReportName + "\""));

									//BEGIN GENERATING
									int ret = plugin.OnRequest(null, "GenerateScheduledReport", pars);
									LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "GenerateScheduledReport returned {0}.", ret.ToString());
									// Only a zero return advances a repeating report.
									if(ret == 0)
									{
										if(m_schedSettings.GetProperty("every").Equals("1"))//Is a repeating report
										{
											// Passes false, so "lastgenerated" is updated. The
											// flag gets true when this save succeeds; the finally
											// block's second save is only for the disable branch.
											bPeriodicSaved = SaveXmlForPeriodicReports(false);
										}
									}

									ProcessActivitySchedulingMessages(plugin.SchedulingActivityMessages, m_strApp);

									//Remove scheduled reports "onetime" that was already generated
									if(m_schedSettings.GetProperty("onetime").Equals("1"))
									{
										// Remove report from ScheduledReports list
										m_COMLink.SendMessage("RemoveReport", null, null, m_strScheduleID);
										// Update scheduled reports tree in ReportUI
										m_COMLink.SendMessage("UpdateUI", null, null, null);
									}
								}
							}
						}
					}
				}
				a = null;

				if(!bLoadedOk)
				{
					LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, "Failed to load the pluginId for sched. report with id= {0}, name= {1}", m_strScheduleID, sReportName);
				}
			}
			catch(Exception ex)
			{
				LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, ex.Message);
			}
			finally
			{
				try
				{
					if (bAddedRunning)
					{
						LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Removing report from running scheduled reports list.");
						m_COMLink.RemoveRunningScheduledReport(m_strScheduleID);
					}
					if (m_schedSettings != null)
					{
						// A second save happens only if this run holds the mutex, which only the
						// disable branch sets and which returns early. It passes true, so
						// "lastgenerated" is not touched.
						if (bAcquiredMutex && m_schedSettings.GetProperty("every").Equals("1") && !bPeriodicSaved)
						{
							SaveXmlForPeriodicReports(true);
						}
					}
					if(bAcquiredMutex)
					{
						mutex.releaseMutex();
						LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Released the mutex.");
					}
				}
				catch (Exception eException)
				{
					LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, "Exception occurred: " + eException.Message);

				} // end try-catch block
			}
		} // End DoThread

		/// <summary>
		/// Moves a repeating report's "date" forward by cuantum×unit under the global mutex and
		/// saves the file. The flag argument suppresses the "lastgenerated" update, and the method
		/// returns true only on a successful save.
		/// </summary>
		private bool SaveXmlForPeriodicReports(bool bIsErrorOccurred)
		{
			bool bAcquiredMutex = false;
			MutexClass mutex = null; 

			try
			{
				LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Attempting to create mutex.");
				mutex = new MutexClass();
				FrameworkSettings settings = new FrameworkSettings("GlobalMutex");
				string sMtxName = settings.GetValue(0);

				if (mutex.createMutex(false, sMtxName) != 1)
				{
					LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Error or locked mutex");
					return false;
				}

				if(mutex.waitMutex(60000, false))//Having received ownership signal from createMutex
				{
					bAcquiredMutex = true;
				}

				if (!bAcquiredMutex)
				{
					LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Aborting synchronization process ...");
					return false;
				}

				LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Having mutex.");

				// Load config file
				reporterCRMI.Framework fw = new Framework();
				fw.SetXMLFileName(m_strConfigFile);
				// The file is reloaded only to check the node. Values are read from and saved
				// through the shared m_schedSettings.
				reporterCRMI.ScheduleSettings schedSettings = fw.ScheduleReports;

				// Get report node
				schedSettings.MoveToReport(m_strScheduleID);

				if(schedSettings == null)
				{
					return false;
				}

				CultureInfo us = new CultureInfo("en-US", false);
				
				// Local time truncated to whole seconds.
				DateTime currentTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, 0, us.Calendar);
				double date = System.Convert.ToDouble(m_schedSettings.GetProperty("date"),us);
				DateTime genDate = DateTime.FromOADate(date);
				string sCuantum = m_schedSettings.GetProperty("cuantum");
				string sUnit = m_schedSettings.GetProperty("unit");

				//Adjust next generation date and last generated attributes
				if(sCuantum != null && sCuantum.Length > 0 && sUnit != null && sUnit.Length > 0)
				{
					int i_cuantum = -1, i_unit = -1;
					try
					{
						i_cuantum = int.Parse(sCuantum);
						i_unit = int.Parse(sUnit);
					}
					catch(ArithmeticException)
					{
						LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, "Cuantum or unit attribute in xml file has an invalid integer value!");
						return false;
					}

					if(i_cuantum != -1 && i_unit != -1)
					{
						int day = 0;
						int hour = 0;
						int minute = 0;
						int month = 0;
						// For example, unit 1 with cuantum 2 adds 2 hours, and unit 3 with cuantum 2
						// adds 14 days.
						switch(i_unit)
						{
							case 0://minutes
								minute = i_cuantum;
								break;
							case 1://hours
								hour = i_cuantum;
								break;
							case 2://days
								day = i_cuantum;
								break;
							case 3://weeks
								day = i_cuantum * 7;
								break;
							case 4://months
								month = i_cuantum;
								break;
							default:
								// -1 is the marker for an unknown unit. Because it is also a day
								// count, cuantum -1 with unit 2 looks the same and is rejected
								// too.
								day = -1;
								break;
						}

						if(day == -1)
						{
							LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, "Error calculating next schedule time value.");
							return false;
						}

						DateTime nextGenDate = genDate;
						nextGenDate = nextGenDate.AddDays(day);
						nextGenDate = nextGenDate.AddHours(hour);
						nextGenDate = nextGenDate.AddMinutes(minute);
						nextGenDate = nextGenDate.AddMonths(month);

						//Make sure that the generation date is greater that the current time
						if(nextGenDate < currentTime)
						{
							LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Rescheduling next generation time from the current time.");
							nextGenDate = currentTime;
							nextGenDate = nextGenDate.AddDays(day);
							nextGenDate = nextGenDate.AddHours(hour);
							nextGenDate = nextGenDate.AddMinutes(minute);
							nextGenDate = nextGenDate.AddMonths(month);
						}

						//Update "lastgenerated" value only if no error ocurred
						if( !bIsErrorOccurred )
						{
							// Both dates are saved as OA doubles with en-US formatting, matching
							// how they are parsed.
							m_schedSettings.SetProperty("lastgenerated", currentTime.ToOADate().ToString(us));
							LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Updating last generated date ...");
						}

						//Update the new scheduled generation time
						m_schedSettings.SetProperty("date", nextGenDate.ToOADate().ToString(us));

						//Update schedule Settings
						m_schedSettings.SaveConfigFile(m_strConfigFile);

						LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Scheduled report data updated successfully to xml file:" + m_strConfigFile);
						LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Next generation date is: " + nextGenDate.ToString());
					}				
				}
				else
				{
					LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, "Error reading cuantum and unit scheduled report properties from xml file.");
					return false;
				}
    
				// Update scheduled reports tree in ReportUI
				m_COMLink.SendMessage("UpdateUI", null, null, null);

				return true;
			}
			catch( Exception e)
			{
				LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, "Error occurred:" + e.ToString());
				return false;
			}
			finally
			{
				if( bAcquiredMutex )
				{
					mutex.releaseMutex();
					LANDETROLog.LogEntry(LANDETROLogType.LOGDEBUG, "Released the mutex.");
				}
			}
		}

		/// <summary>
		/// Find the App Plugin tool with the desired report id
		/// </summary>
		/// <param name="tool">App Plugin tool</param>
		/// <param name="sReportId">report id string</param>
		/// <returns>App Plugin tool</returns>
		private FxTool GetAppPlugin(FxTool tool, string sReportId)
		{
			try
			{
				// Depth-first search. Sibling iteration goes through the parent's cursor, so the
				// recursive call is assumed to keep the cursor on its own node.
				FxTool tmpTool = tool.GetFirstChildTool();
				while(tmpTool != null && tmpTool.GetProperty("id") != sReportId)
				{
					if(tmpTool.ChildToolsCount > 0)
					{
						FxTool foundTool = GetAppPlugin(tmpTool, sReportId);
						if(foundTool != null && (foundTool.GetProperty("id").Equals(sReportId)))
						{
							return foundTool;
						}
					}
					tmpTool = tool.GetNextChildTool();
				}
				// Returns null when no child or descendant has the id.
				return tmpTool;
			}
			catch(Exception ex)
			{
				LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, ex.Message);
				return null;
			}
		}
	}
}
