/*
 * Bridges a peer process, whose two anonymous pipe handles arrive on the command line, with a
 * DCS-BIOS feed reached through a UDP client. Every 100 ms a UI-thread timer builds a CommObject
 * from the current values of fixed common variables and of the variables chosen for the current
 * aircraft, then writes it as JSON to the outgoing pipe. An asynchronous read loop parses each
 * incoming message. The first pulled string carries commands that are forwarded over UDP. The
 * second names variables to add, which are queued and applied on the UI thread by a slower timer,
 * which also closes the window after about 200 s of pipe silence.
 */
using AaoDcsBridge.DcsDefs;
using AaoDcsBridge.JSON;
using AaoDcsBridge.Network;
using AaoDcsBridge.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace AaoDcsBridge
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Nothing in the program fills or drains this queue; only addvarqueue is consumed.
        /// </summary>
        public static ConcurrentQueue<SimVar> setqueue = new ConcurrentQueue<SimVar>();
        /// <summary>
        /// Filled by the pipe read callback off the UI thread and drained by ShutdownTimer_Tick on
        /// it, so variable additions that touch the listbox run on the dispatcher thread.
        /// </summary>
        public static ConcurrentQueue<string> addvarqueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Reused for every outgoing message: the constructor fills pullstringlvars once, each API
        /// tick replaces setvars and setstringvars, and the get lists stay null.
        /// </summary>
        public static CommObject apiComm;

        /// <summary>
        /// Each completed read is decoded as one whole JSON message.
        /// </summary>
        private byte[] inBuffer = new byte[65535];
        private Definitions profile = Definitions.Instance;

        private DispatcherTimer apiTimer;
        private DispatcherTimer shutdownTimer;
        private int shutdownCounter = 0;

        private AnonymousPipeClientStream readPipe = null;
        private AnonymousPipeClientStream writePipe = null;

        /// <summary>
        /// Starts empty and is only ever replaced by a non-empty aircraft name, so it is never
        /// null.
        /// </summary>
        private string currentAircraft = "";
        /// <summary>
        /// Built in AddStaticVariables; ApiTimer_Tick reads it without a null check, which works
        /// because the API timer starts only after this is set.
        /// </summary>
        private DcsVariable acVar;
        /// <summary>
        /// Null until an aircraft is seen or a variable is added; once set it always refers to an
        /// entry in profile.configDb.configs, so edits to its list are part of the profile.
        /// </summary>
        private AircraftConfiguration currentConfig = null;
        private VariableTree varTreeDlg = null;
        private EventTree evtTreeDlg = null;
        public static List<DcsVariable> staticVars = new List<DcsVariable>();   // standard variables that are read always

        /// <summary>
        /// Created only at the end of MainWindow_Loaded; every use checks for null because sends
        /// can happen before that or after a failed start.
        /// </summary>
        private DcsUDPClient myClient = null;

        public MainWindow()
        {
            // Read before the window is built so profile.version is available for the title.
            profile.ReadXML();

            InitializeComponent();
            Title = "AxisAndOhs DCS Bridge (c)2023 Melbetra-SI Version: " + profile.version;
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;

            apiTimer = new DispatcherTimer();
            // How often a full variable snapshot is pushed down the write pipe.
            apiTimer.Interval = new TimeSpan(0, 0, 0,0,100);
            apiTimer.Tick += ApiTimer_Tick;

            shutdownTimer = new DispatcherTimer();
            // With the limit in ShutdownTimer_Tick, the window closes roughly 200 to 220 s after
            // the last pipe read that returned data.
            shutdownTimer.Interval = new TimeSpan(0, 0, 20);
            shutdownTimer.Tick += ShutdownTimer_Tick;

            apiComm = new CommObject();
            // Order matters: OnDataReceived treats index 0 of the returned pull list as commands
            // to send and index 1 as variables to add.
            apiComm.pullstringlvars = new List<SimStringVar>();
            SimStringVar tstInputPull = new SimStringVar() { var= "(L:AAO_BVARS_SET, String)" };
            apiComm.pullstringlvars.Add(tstInputPull);
            tstInputPull = new SimStringVar() { var = "(L:AAO_DCS_VAR_ADD, String)" };
            apiComm.pullstringlvars.Add(tstInputPull);
        }

        private void ShutdownTimer_Tick(object sender, EventArgs e)
        {
            // check if there are variables to add from 3rd party
            string newvar;
            // Drained here on the UI thread; entries that arrive while no configuration exists are
            // dequeued and dropped, and names unknown to the definitions are ignored.
            while (addvarqueue.TryDequeue(out newvar))
            {
                if (currentConfig != null)
                {
                    DcsVariable dcsVar = DcsVarDefinitions.GetVariable(newvar);
                    if (dcsVar != null)
                    {
                        // Same path as picking the variable in the dialog: it joins the current
                        // configuration, the profile is saved and the list refreshed.
                        VarTree_OnItemSelected(dcsVar);
                    }
                }
            }

            // Close needs the counter above 10; every pipe read with data resets it to 0.
            shutdownCounter++;
            if (shutdownCounter> 10)
            {
                // Both timers are stopped before Close so no further tick fires during shutdown.
                shutdownTimer.Stop();
                apiTimer.Stop();
                Close();
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Child dialogs are closed first; their Closed handlers reset these fields to null.
            if (varTreeDlg != null)
                varTreeDlg.Close();
            if (evtTreeDlg != null)
                evtTreeDlg.Close();
            if (myClient!=null)
            {
                // Close failures are swallowed so the profile is still written and the pipes
                // closed.
                try
                {
                    myClient.Close();
                }
                catch
                { }
            }
            shutdownTimer.Stop();
            apiTimer.Stop();
            profile.WriteXML();
            if (readPipe != null)
            {
                try
                {
                    readPipe.Close();
                }
                catch { }
            }
            if (writePipe != null)
            {
                try
                {
                    writePipe.Close();
                }
                catch { }
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Element 0 is the executable path, so the two pipe handles are elements 1 and 2.
            string[] args = Environment.GetCommandLineArgs();

            // Anything other than exactly two handles ends the process at once, with no log entry.
            if (args == null || args.Length != 3)
            {
                Environment.Exit(0);
            }

            try
            {
                // load definitions
                profile.logIt("Loading DCS-BIOS variable definitions");
                // Must come before AddStaticVariables, which looks the common variables up in
                // these definitions.
                DcsVarDefinitions.LoadDefinitions();
                AddStaticVariables();
                profile.logIt("Finished");

                profile.logIt("Connecting Pipes");
                // The first handle is the end this side writes to and the second the end it reads
                // from.
                string writeHandle = args[1];
                string readHandle = args[2];

                readPipe = new AnonymousPipeClientStream(PipeDirection.In, readHandle);
                writePipe = new AnonymousPipeClientStream(PipeDirection.Out, writeHandle);
                profile.logIt("Pipes established");
                profile.logIt("Begin Read");
                // Starts the read loop; OnDataReceived re-arms it after each message.
                readPipe.BeginRead(inBuffer, 0, inBuffer.Length, OnDataReceived, readPipe);

                this.WindowState = WindowState.Minimized;

                // Started only after acVar exists and both pipes are open, since every tick uses
                // them.
                apiTimer.Start();
                profile.logIt("Initialization finished");

                // Created last; if connecting throws, the catch below ends the process even though
                // the pipes are already open.
                myClient = new DcsUDPClient();
                myClient.ConnectToServer();
            }
            catch (Exception ex)
            {
                profile.logIt("Initialization failed: " + ex.Message);
                profile.logIt("   stack trace: " + ex.StackTrace);

                Environment.Exit(0);
            }
        }

        private void AddStaticVariables()
        {
            // The aircraft name is built here rather than looked up, so it is present even if the
            // definitions lack it; it is the only string among the common variables.
            acVar = new DcsVariable();
            acVar.description = "Aicraft";
            acVar.varname = "CommonData_AIRCRAFT";
            acVar.isString = true;
            acVar.strLen = 24;
            staticVars.Add(acVar);

            // Each remaining common variable is added only if the loaded definitions contain it.
            AddStaticVar("CommonData_ALT_MSL_FT_A");
            AddStaticVar("CommonData_HDG_DEG");
            AddStaticVar("CommonData_IAS_US_A");
            AddStaticVar("CommonData_LAT_DEG");
            AddStaticVar("CommonData_LAT_SEC");
            AddStaticVar("CommonData_LAT_SEC_FRAC_A");
            AddStaticVar("CommonData_LON_DEG");
            AddStaticVar("CommonData_LON_SEC");
            AddStaticVar("CommonData_LON_SEC_FRAC_A");
        }

        private void AddStaticVar(string varId)
        {
            // A name missing from the definitions is skipped silently.
            DcsVariable staticVar = DcsVarDefinitions.GetVariable(varId);
            if (staticVar != null)
            {
                staticVars.Add(staticVar);
            }
        }

        private void ApiTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Both set lists are rebuilt from scratch on every tick, so each message carries a
                // full snapshot rather than changes.
                apiComm.setvars = new List<SimVar>();
                apiComm.setstringvars = new List<SimStringVar>();

                // check current aircraft
                string ac = acVar.StringValue;
                // An empty or null name leaves the previous aircraft and configuration in place.
                if (ac != null && ac.Length>0)
                {
                    // On a change, PopulateListbox finds or creates the configuration for the new
                    // aircraft and refills the listbox.
                    if (!ac.Equals(currentAircraft))
                    {
                        // aircraft changed
                        currentAircraft = ac;
                        lbCurrentAc.Text = ac;
                        // populate config box
                        PopulateListbox();
                    }
                }

                // static vars
                foreach (DcsVariable dcsVar in staticVars)
                {
                    // Strings and numbers go to separate lists with different name forms, e.g.
                    // CommonData_HDG_DEG is sent as (L:CommonData_HDG_DEG) with IntValue, while
                    // CommonData_AIRCRAFT is sent as (L:CommonData_AIRCRAFT, String).
                    if (dcsVar.isString)
                    {
                        SimStringVar simVar = new SimStringVar();
                        simVar.var = "(L:" + dcsVar.varname + ", String)";
                        simVar.value = dcsVar.StringValue;
                        apiComm.setstringvars.Add(simVar);
                    }
                    else
                    {
                        SimVar simVar = new SimVar();
                        simVar.var = "(L:" + dcsVar.varname + ")";
                        simVar.value = dcsVar.IntValue;
                        apiComm.setvars.Add(simVar);
                    }
                }

                // set configured variables
                if (currentConfig != null)
                {
                    // Configured variables are appended after the common ones, named the same way.
                    foreach (DcsVariable dcsVar in currentConfig.readVariables)
                    {
                        if (dcsVar.isString)
                        {
                            SimStringVar simVar = new SimStringVar();
                            simVar.var = "(L:" + dcsVar.varname + ", String)";
                            simVar.value = dcsVar.StringValue;
                            apiComm.setstringvars.Add(simVar);
                        }
                        else
                        {
                            SimVar simVar = new SimVar();
                            simVar.var = "(L:" + dcsVar.varname + ")";
                            simVar.value = dcsVar.IntValue;
                            apiComm.setvars.Add(simVar);
                        }
                    }
                }

                // The whole CommObject is serialized, so the two pull requests set up in the
                // constructor go out with every snapshot.
                byte[] response = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(apiComm));
                writePipe.Write(response, 0, response.Length);
                // WaitForPipeDrain blocks the UI thread until the reader has taken the bytes, so a
                // stalled reader also stalls the window.
                writePipe.WaitForPipeDrain();
            }
            catch (Exception ex)
            {
                // A failed tick is only logged; the next tick tries again.
                profile.logIt("ApiTimer ex " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; the next read is re-armed at the end, even after a parse
        /// error, but not after a read of zero bytes, which means the add-on closed its end.
        /// </summary>
        private void OnDataReceived(IAsyncResult ar)
        {
            // Completes the read begun in MainWindow_Loaded or at the end of the previous call.
            int read = readPipe.EndRead(ar);
            if (read == 0)
                return;
            string s = Encoding.UTF8.GetString(inBuffer, 0, read);

            try
            {
                CommObject comm = JsonConvert.DeserializeObject<CommObject>(s);
                // Index 0 answers the first pull request: a '|'-separated list of 'name;value'
                // commands.
                if (comm.pullstringlvars != null && comm.pullstringlvars.Count>0)
                {
                    SimStringVar cmd = comm.pullstringlvars[0];
                    if (cmd != null && cmd.value != null && cmd.value.Length>0)
                    {
                        string[] cmds = cmd.value.Split(new char[] { '|' });
                        foreach (string cmdp in cmds)
                        {
                            if (cmdp!= null && cmdp.Length>2)
                            {
                                string[] cmdf = cmdp.Split(new char[] { ';' });
                                // The first two characters of the name are dropped and the value
                                // is rounded to a 16-bit integer, e.g. 'abFOO;2.6' gives 'FOO 3';
                                // a part without ';' or a value out of range throws, which skips
                                // the rest of this message.
                                string sendCommand = cmdf[0].Substring(2, cmdf[0].Length - 2) + " " + Convert.ToInt16(double.Parse(cmdf[1], CultureInfo.InvariantCulture));

                                profile.logIt("Sending " + sendCommand);
                                if (myClient != null)
                                {
                                    myClient.SendData(sendCommand);
                                }
                            }
                        }

                    }
                }
                // check if variables need to be added
                if (comm.pullstringlvars!=null && comm.pullstringlvars.Count>1 && currentConfig!=null)
                {
                    SimStringVar cmd2 = comm.pullstringlvars[1];
                    if (cmd2 != null && cmd2.value != null && cmd2.value.Length > 0)
                    {
                        string[] cmds = cmd2.value.Split(new char[] { '|' });
                        foreach (string cmdp in cmds)
                        {
                            profile.logIt("got " + cmdp);
                            if (cmdp != null && cmdp.Length > 2)
                            {
                                // ShutdownTimer_Tick applies queued names, so an addition can wait
                                // up to one 20 s tick.
                                addvarqueue.Enqueue(cmdp);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                profile.logIt("ex " + ex.Message + ex.StackTrace);
            }

            // Reached even after a parse error, so any data received counts as a sign of life.
            shutdownCounter = 0;
            // The shutdown timer is first started here, so the window never closes on its own
            // before the first message arrives.
            if (!shutdownTimer.IsEnabled)
                shutdownTimer.Start();

            readPipe.BeginRead(inBuffer, 0, inBuffer.Length, OnDataReceived, readPipe);
        }

        private void bAdd_Click(object sender, RoutedEventArgs e)
        {
            // Only one variable dialog at a time; VarTree_Closed clears the field so the next
            // click opens a fresh one.
            if (varTreeDlg == null)
            {
                // The dialog gets the current aircraft name, or null when no configuration exists
                // yet.
                varTreeDlg = new VariableTree(currentConfig!=null ? currentConfig.aircraftName : null)
                {
                    Owner = this
                };
                varTreeDlg.OnItemSelected += VarTree_OnItemSelected;
                varTreeDlg.Closed += VarTree_Closed;
                varTreeDlg.ShowDialog();
            }
        }

        private void VarTree_Closed(object sender, EventArgs e)
        {
            varTreeDlg = null;
        }

        private void VarTree_OnItemSelected(DcsVariable _args)
        {
            // With no configuration yet, one is created for the current aircraft, whose name may
            // still be empty.
            if (currentConfig==null)
            {
                currentConfig = new AircraftConfiguration()
                {
                    guid = Guid.NewGuid(),
                    aircraftName = currentAircraft,
                    readVariables = new List<DcsVariable>()
                };
                profile.configDb.configs.Add(currentConfig);
            }

            // A variable that List.Contains already finds is skipped, so nothing is saved or
            // redrawn for it.
            if (!currentConfig.readVariables.Contains(_args))
            {
                currentConfig.readVariables.Add(_args);
                profile.WriteXML();
                // PopulateListbox looks the configuration up again by aircraft name before
                // redrawing.
                PopulateListbox();
            }
        }

        private void bRemove_Click(object sender, RoutedEventArgs e)
        {
            // Needs both a selected item and a configuration.
            if (lbConfig.SelectedItem!=null && currentConfig != null)
            {
                DcsVariable selectedItem = (DcsVariable)lbConfig.SelectedItem;
                if (currentConfig.readVariables.Contains(selectedItem))
                {
                    currentConfig.readVariables.Remove(selectedItem);
                }

                // The profile is saved and the list redrawn even when the item was not in the
                // configuration.
                profile.WriteXML();
                PopulateListbox();
            }
        }

        private void PopulateListbox()
        {
            // currentAircraft is never null, so this lookup runs on every call and can replace
            // currentConfig.
            if (currentAircraft!=null)
            {
                currentConfig = null;
                foreach (AircraftConfiguration cfg in profile.configDb.configs)
                {
                    // If several configurations share the name, the last one in the list wins.
                    if (cfg.aircraftName!=null && cfg.aircraftName.Equals(currentAircraft))
                        currentConfig = cfg;
                }

                // An aircraft with no saved config gets a new one of its own.
                if (currentConfig == null)
                {
                    currentConfig = new AircraftConfiguration()
                    {
                        guid = Guid.NewGuid(),
                        aircraftName = currentAircraft,
                        readVariables = new List<DcsVariable>()
                    };
                    profile.configDb.configs.Add(currentConfig);
                }
            }

            if (currentConfig!=null)
            {
                // Cleared and refilled in the configuration's list order.
                lbConfig.Items.Clear();
                foreach (DcsVariable dcsVar in currentConfig.readVariables)
                {
                    lbConfig.Items.Add(dcsVar);
                }
            }
        }

        private void bEvents_Click(object sender, RoutedEventArgs e)
        {
            // Same single-instance pattern as the variable dialog.
            if (evtTreeDlg == null)
            {
                evtTreeDlg = new EventTree(currentConfig != null ? currentConfig.aircraftName : null)
                {
                    Owner = this
                };
                // Test inputs from the event dialog are sent over UDP unchanged.
                evtTreeDlg.OnTestInput += EvtTreeDlg_OnTestInput;
                evtTreeDlg.Closed += evtTree_Closed;
                evtTreeDlg.ShowDialog();
            }
        }

        private void EvtTreeDlg_OnTestInput(string _args)
        {
            if (myClient != null)
            {
                // Send failures are ignored.
                try
                {
                    myClient.SendData(_args);
                }
                catch
                { }
            }
        }
        private void evtTree_Closed(object sender, EventArgs e)
        {
            evtTreeDlg = null;
        }

        private void bConfig_Click(object sender, RoutedEventArgs e)
        {
            // Modal settings dialog; Prf_Closed saves the profile when it closes.
            Profile prf = new Profile()
            {
                Owner = this
            };
            prf.Closed += Prf_Closed;
            prf.ShowDialog();
        }

        private void Prf_Closed(object sender, EventArgs e)
        {
            profile.WriteXML();
        }
    }
}
