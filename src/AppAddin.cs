/*
 * Registers the add-in with the host; Run first resolves two required configuration variables,
 * then caches the host's COM application and subscribes to model-change and new-file events. Those
 * handlers, and unload, end any in-progress tool by starting the default command. If a variable is
 * missing, Run calls its own unload handling instead.
 */
using System;
using Bentley.MstnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;


namespace PlaceBubbleNote
	{
	[AddIn(MdlTaskID = "PlaceBubbleNote")]
	public class AppAddin : AddIn
		{
		public static AppAddin s_appaddin = null;
		private static Bentley.Interop.MicroStationDGN.Application s_comapp = null;

		internal static AddIn MyAddin
			{
			get
				{
				return s_appaddin;
				}
			}

		internal static Bentley.Interop.MicroStationDGN.Application ComApp
			{
			get
				{
				return s_comapp;
				}
			}

		public AppAddin(System.IntPtr mdlDescriptor)
		: base(mdlDescriptor)
			{
			s_appaddin = this;
			}

		~AppAddin()
			{
			if (s_appaddin != null)
				{
				s_appaddin = null;
				}

			if (s_comapp != null)
				{
				s_comapp = null;
				}
			}


		/// <summary>
		/// Returns 0 in both branches; a configuration failure shows only as a message box and the
		/// direct OnUnloaded call.
		/// </summary>
		protected override int Run(string[] commandLine)
			{
			if (SetMSConfigVariables())
				{ 
				// Cached before the handlers are attached, since both handlers use it.
				s_comapp = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp;

				this.ModelChangedEvent += new ModelChangedEventHandler(OnModelChanged);
				this.NewDesignFileEvent += new NewDesignFileEventHandler(OnNewDesignFile);
				}
			else
				{
				OnUnloaded(new UnloadedEventArgs(UnloadReasons.MdlUnloadDisallowed));
				}

			return 0;
			}


		private void OnNewDesignFile(AddIn sender, NewDesignFileEventArgs eventArgs)
			{
			if (GlobalSettings.toolstatus != 0)
				{
				s_comapp.CommandState.StartDefaultCommand();
				}
			}

		private void OnModelChanged(AddIn senderIn, ModelChangedEventArgs eventArgsIn)
			{
			if (GlobalSettings.toolstatus != 0)
				{
				s_comapp.CommandState.StartDefaultCommand();
				}
			}

	
		protected override void OnUnloaded(UnloadedEventArgs eventArgs)
			{
			if (s_comapp != null)
				{
				// Any toolstatus other than bmd_unkown (value 0) means a tool is mid-placement.
				if (GlobalSettings.toolstatus != 0)
					{
					s_comapp.CommandState.StartDefaultCommand();
					}

				s_comapp = null;
				}

			if (s_appaddin != null)
				{
				s_appaddin = null;
				}

			// UnloadKind is overwritten with MdlUnloadDisallowed whatever reason arrived.
			eventArgs.UnloadKind = UnloadReasons.MdlUnloadDisallowed;
			base.OnUnloaded(eventArgs);
			}

		/// <summary>
		/// Each lookup runs only while its value is still empty and earlier checks passed, so a
		/// missing xmlpath skips the xmlvallog check; returns true only when both values are set.
		/// </summary>
		static private bool SetMSConfigVariables()
			{
			bool isconfigdefined = true;

			if (isconfigdefined && GlobalSettings.CfgVarValue_xmlpath == string.Empty)
				{
				if (ConfigurationManager.IsVariableDefined(GlobalSettings.CfgVarName_xmlpath))
					{
					GlobalSettings.CfgVarValue_xmlpath = ConfigurationManager.GetVariable(GlobalSettings.CfgVarName_xmlpath);
					}
				else
					{
					isconfigdefined = false;
					System.Windows.MessageBox.Show((GlobalSettings.CfgVarName_xmlpath + " Not Defined"));
					}
				}

			if (isconfigdefined && GlobalSettings.CfgVarValue_xmlvallog == string.Empty)
				{
				if (ConfigurationManager.IsVariableDefined(GlobalSettings.CfgVarName_xmlvallog))
					{
					GlobalSettings.CfgVarValue_xmlvallog = ConfigurationManager.GetVariable(GlobalSettings.CfgVarName_xmlvallog);
					}
				else
					{
					isconfigdefined = false;
					System.Windows.MessageBox.Show((GlobalSettings.CfgVarName_xmlvallog + " Not Defined"));
					}
				}

			return isconfigdefined;
			}

		}

	}
