/*
 * Runs a UDP reachability check between two addresses and shows the results in a modal GTK dialog.
 * Creating the dialog adds four host routes. The Connect button starts a worker thread that runs
 * Conx.ConnectPorts over a fixed port list. The worker reports each step through Conx events; the
 * handlers pass every update to the GTK thread with Application.Invoke. Closing the dialog stops
 * the worker, deletes the routes and destroys the window. Restarting the scan stops the previous
 * worker but keeps the routes.
 */
using Gdk;
	
using Gtk;
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garlevik.Ars;
using Garlevik;

namespace ConfigAdvisor
{
	public class PortScanDlg : Gtk.Dialog
	{
		
		/// <summary>
		/// Runs the port checks on a background thread and reports through events. The two UDP
		/// clients are fields so that CloseThread, called from the GTK thread, can close the
		/// sockets of the attempt in progress.
		/// </summary>
		protected class Conx 
		{
			/// <summary>
			/// Ports are checked in this order, one attempt each. The count of entries sets how
			/// many OnWorking/OnResult pairs a full run raises.
			/// </summary>
			private int[] ports = { 4001, 4007, 4008, 4005, 4061, 4062, 4063, 4004, 4066, 4067, 4068, 4069, 67, 68 };
			
			public string Host1
            {
                get;
                set;
            }
			
			public string Host2
            {
                get;
                set;
            }
			
			/// <summary>
			/// Read at the top of each loop pass, so an abort takes effect only between ports,
			/// after the current attempt and its 200 ms pause.
			/// </summary>
			private bool _abort = false; 
			private UdpClient _thisEndUdpClient = null;
            private UdpClient _otherEndUdpClient = null;

            public Conx(string hostName, string otherHostName)
            {
                this.Host1 = hostName;
                this.Host2 = otherHostName;
            }

            public void ConnectPorts()
            {
                // Carries the previous port's result, so OnWorking receives false for the first
                // port and the prior outcome after that; the dialog's handler ignores it.
                bool ret = false;
                for (int i = 0; i < ports.Length; i++)
                {
                    try
                    {
                        // Breaking out still reaches OnFinishWork below, so an aborted run also
                        // reports itself finished.
                        if (_abort) break;

                        if(OnWorking != null)
                            OnWorking(ports[i], ret);
                        ret = PortConnect(Host1, Host2, ports[i]);
                        if(OnResult != null)
                            OnResult(ports[i], ret);
                    }
                    catch (SocketException e)
                    {
                        if (OnError != null)
                            OnError(e, ports[i]);
                    }
                    catch (Exception exc)
                    {
                        if (OnError != null)
                            OnError(exc, ports[i]);
                    }

                    // The pause runs after every port, whether it succeeded, failed or threw.
                    Thread.Sleep(200);
                }

                if (OnFinishWork != null)
                    OnFinishWork();
            }

            /// <summary>
            /// Binds the local receive port and the tested port, sends RESPONSE from the tested
            /// port to ip1:PORT_DEFAULT, and waits up to 10 seconds for a datagram there. The
            /// result is true when every received byte matches the sent byte at the same index. ip2
            /// is parsed, so a malformed value fails the attempt, but the endpoint built from it is
            /// never used.
            /// </summary>
            private bool PortConnect(string ip1, string ip2, int port)
            {
                bool ret = false;
                try
                {
                    IPEndPoint thisEnd = new IPEndPoint(IPAddress.Parse(ip1), PORT_DEFAULT);
                    IPEndPoint otherEnd = new IPEndPoint(IPAddress.Parse(ip2), port);

                    _thisEndUdpClient = new UdpClient(PORT_DEFAULT);
                    // Binding here fails with AddressAlreadyInUse when another socket holds the
                    // port; the filtered catch below passes only that error up to ConnectPorts.
                    _otherEndUdpClient = new UdpClient(port);

                    byte[] bytes = Encoding.ASCII.GetBytes(RESPONSE);
                    _otherEndUdpClient.Send(bytes, bytes.Length, thisEnd);
                    
                    _thisEndUdpClient.Client.ReceiveTimeout = 10000;
                    // Receive replaces thisEnd with the sender's endpoint. When no datagram
                    // arrives within the timeout, it throws, and the general catch reports false.
                    Byte[] receiveBytes = _thisEndUdpClient.Receive(ref thisEnd);

                    ret = true;
                    // A reply longer than the two sent bytes indexes past the end of bytes, and
                    // the resulting exception becomes false. A zero-length reply skips the loop
                    // and counts as true.
                    for (int i = 0; i < receiveBytes.Length; i++)
                    {
                        if (receiveBytes[i] != bytes[i])
                            ret = false;
                    }
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    // Rethrown so the caller raises OnError, which the dialog words as the port
                    // being in use, rather than OnResult(false).
                    throw;
                }
                catch (Exception)
                {
                    ret = false;
                }
                finally
                {
                    // Both clients are closed on every path, so the next port can bind
                    // PORT_DEFAULT again.
                    if (_thisEndUdpClient != null)
                        _thisEndUdpClient.Close();
                    if (_otherEndUdpClient != null)
                        _otherEndUdpClient.Close();
                }
                return ret;
            }

            public delegate void ResultDelegate(int port, bool result);
            public delegate void ErrorDelegate(Exception exception, int port);
            public delegate void CloseDelegate();
            public delegate void FinishDelegate();
            
            public event ResultDelegate OnResult;
            public event ErrorDelegate OnError;
            public event CloseDelegate OnCloseThread;
            public event ResultDelegate OnWorking;
            public event FinishDelegate OnFinishWork;

            /// <summary>
            /// Sets the abort flag and closes both sockets. OnCloseThread is raised only when
            /// callCloseCallback is true; the dialog passes false when it restarts a scan and must
            /// not destroy itself.
            /// </summary>
            public void CloseThread(bool callCloseCallback)
            {
                _abort = true;
                if (_thisEndUdpClient != null)
                    _thisEndUdpClient.Close();
                if (_otherEndUdpClient != null)
                    _otherEndUdpClient.Close();

                if(OnCloseThread != null && callCloseCallback)
                    OnCloseThread();
            }
			
		}
		
        private const string REQUEST = "CONX";
        private const string RESPONSE = "OK";

        /// <summary>
        /// Local port on which every attempt waits for the datagram, whatever port is under test.
        /// </summary>
        private const int PORT_DEFAULT = 41000;
        /// <summary>
        /// All-ones mask, so each route added or deleted covers exactly one address.
        /// </summary>
        private const string HOST_MASK = "255.255.255.255";

        /// <summary>
        /// Format string for labelTarget; {0} is the port being tried.
        /// </summary>
        private const string LabelTargetTag = "Connecting on port {0}...";

		private Gtk.Fixed fixed1;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TextView textviewResults;
		private Gtk.Label labelTarget;
		private Gtk.Label label1;
		private Gtk.Button buttonStart;
		private Gtk.Image image24;
		private Gtk.EventBox eventbox1;
		private Gtk.Label labelWarning;
		private Gtk.Button buttonCancel;

		private string host1;
		private string host2;
		private string caiIPRadio1;
		private string caiIPRadio2;
		private string caiIPReceiver1;
		private string caiIPReceiver2;

        /// <summary>
        /// Tick count of the previous log line, or of the scan start, used by UpdateText for the
        /// elapsed time shown on each line.
        /// </summary>
        private long initialTime = 0;
		private Thread portscan = null;
		private Conx conx = null;
		/// <summary>
		/// Gates UpdateText. It is cleared before a restart so that invokes already queued by the
		/// old worker append nothing.
		/// </summary>
		private bool _threadAlive = false;

		/// <summary>
		/// Builds the layout on a Gtk.Fixed using absolute pixel positions, shows it, and then
		/// connects the signal handlers. Closing the window and clicking Close both go to
		/// OnButtonCancelClicked.
		/// </summary>
		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			this.WidthRequest = 370;
			this.Name = "ConfigAdvisor.PortScanDlg";
			this.Title = Mono.Unix.Catalog.GetString ("Port Connect");
			this.Icon = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.radio.ico");
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.Modal = true;
			this.Resizable = false;
			this.AllowGrow = false;
			
			Gtk.VBox dialogVBox = this.VBox;
			dialogVBox.Name = "dialog1_VBox";
			dialogVBox.BorderWidth = ((uint)(2));
			
			this.fixed1 = new Gtk.Fixed ();
			this.fixed1.WidthRequest = 370;
			this.fixed1.HeightRequest = 220;
			this.fixed1.Name = "fixed1";
			this.fixed1.HasWindow = false;
			
			this.GtkScrolledWindow = new Gtk.ScrolledWindow ();
			this.GtkScrolledWindow.WidthRequest = 320;
			this.GtkScrolledWindow.HeightRequest = 130;
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
			
			this.textviewResults = new Gtk.TextView ();
			this.textviewResults.CanFocus = true;
			this.textviewResults.Name = "textviewResults";
			this.textviewResults.Editable = false;
			this.textviewResults.CursorVisible = false;
			this.GtkScrolledWindow.Add (this.textviewResults);
			this.fixed1.Add (this.GtkScrolledWindow);
			Gtk.Fixed.FixedChild scrolledChild = ((Gtk.Fixed.FixedChild)(this.fixed1 [this.GtkScrolledWindow]));
			scrolledChild.X = 30;
			scrolledChild.Y = 82;
			
			this.labelTarget = new Gtk.Label ();
			this.labelTarget.Name = "labelTarget";
			this.labelTarget.LabelProp = Mono.Unix.Catalog.GetString ("Connecting...");
			this.fixed1.Add (this.labelTarget);
			Gtk.Fixed.FixedChild labelTargetChild = ((Gtk.Fixed.FixedChild)(this.fixed1 [this.labelTarget]));
			labelTargetChild.X = 130;
			labelTargetChild.Y = 17;
			
			this.label1 = new Gtk.Label ();
			this.label1.WidthRequest = 328;
			this.label1.Name = "label1";
			this.label1.LabelProp = Mono.Unix.Catalog.GetString ("<b>NOTE: Make sure there are at least 2 local radios in this computer.</b>");
			this.label1.UseMarkup = true;
			this.label1.Wrap = true;
			this.fixed1.Add (this.label1);
			Gtk.Fixed.FixedChild label1Child = ((Gtk.Fixed.FixedChild)(this.fixed1 [this.label1]));
			label1Child.X = 30;
			label1Child.Y = 47;
			
			this.buttonStart = new Gtk.Button ();
			this.buttonStart.WidthRequest = 90;
			this.buttonStart.HeightRequest = 30;
			this.buttonStart.CanFocus = true;
			this.buttonStart.Name = "buttonStart";
			this.buttonStart.UseUnderline = true;
			Gtk.Alignment startAlignment = new Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			Gtk.HBox startBox = new Gtk.HBox ();
			startBox.Spacing = 2;
			Gtk.Image startImage = new Gtk.Image ();
			startImage.Pixbuf = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.port.png");
			startBox.Add (startImage);
			Gtk.Label startLabel = new Gtk.Label ();
			startLabel.LabelProp = Mono.Unix.Catalog.GetString ("Co_nnect");
			startLabel.UseUnderline = true;
			startBox.Add (startLabel);
			startAlignment.Add (startBox);
			this.buttonStart.Add (startAlignment);
			this.fixed1.Add (this.buttonStart);
			Gtk.Fixed.FixedChild buttonStartChild = ((Gtk.Fixed.FixedChild)(this.fixed1 [this.buttonStart]));
			buttonStartChild.X = 30;
			buttonStartChild.Y = 10;
			
			this.image24 = new Gtk.Image ();
			this.image24.Name = "image24";
			this.image24.Pixbuf = Stetic.IconLoader.LoadIcon (this, "gtk-dialog-warning", Gtk.IconSize.Menu);
			this.fixed1.Add (this.image24);
			Gtk.Fixed.FixedChild image24Child = ((Gtk.Fixed.FixedChild)(this.fixed1 [this.image24]));
			image24Child.X = 30;
			image24Child.Y = 235;
			
			this.eventbox1 = new Gtk.EventBox ();
			this.eventbox1.Name = "eventbox1";
			this.labelWarning = new Gtk.Label ();
			this.labelWarning.Name = "labelWarning";
			this.labelWarning.LabelProp = Mono.Unix.Catalog.GetString ("<u><b><span foreground='blue'>Check in advance</span></b></u>");
			this.labelWarning.UseMarkup = true;
			this.eventbox1.Add (this.labelWarning);
			this.fixed1.Add (this.eventbox1);
			Gtk.Fixed.FixedChild eventbox1Child = ((Gtk.Fixed.FixedChild)(this.fixed1 [this.eventbox1]));
			eventbox1Child.X = 47;
			eventbox1Child.Y = 234;
			
			dialogVBox.Add (this.fixed1);
			Gtk.Box.BoxChild fixed1Child = ((Gtk.Box.BoxChild)(dialogVBox [this.fixed1]));
			fixed1Child.Position = 0;
			
			Gtk.HButtonBox actionArea = this.ActionArea;
			actionArea.Name = "dialog1_ActionArea";
			actionArea.Spacing = 10;
			actionArea.BorderWidth = ((uint)(5));
			actionArea.LayoutStyle = Gtk.ButtonBoxStyle.End;
			
			this.buttonCancel = new Gtk.Button ();
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseUnderline = true;
			this.buttonCancel.Label = Mono.Unix.Catalog.GetString ("_Close");
			this.AddActionWidget (this.buttonCancel, Gtk.ResponseType.Cancel);
			Gtk.ButtonBox.ButtonBoxChild buttonCancelChild = ((Gtk.ButtonBox.ButtonBoxChild)(actionArea [this.buttonCancel]));
			buttonCancelChild.Expand = false;
			buttonCancelChild.Fill = false;
			
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			this.DefaultWidth = 400;
			this.DefaultHeight = 300;
			this.Show ();
			// Close and the Close button share one handler, so both paths stop the worker and
			// delete the routes.
			this.Close += new System.EventHandler (this.OnButtonCancelClicked);
			this.buttonStart.Clicked += new System.EventHandler (this.OnButtonStartClicked);
			this.eventbox1.EnterNotifyEvent += new Gtk.EnterNotifyEventHandler (this.OnEventbox1EnterNotifyEvent);
			this.eventbox1.LeaveNotifyEvent += new Gtk.LeaveNotifyEventHandler (this.OnEventbox1LeaveNotifyEvent);
			this.eventbox1.ButtonPressEvent += new Gtk.ButtonPressEventHandler (this.OnEventbox1ButtonPressEvent);
			this.buttonCancel.Clicked += new System.EventHandler (this.OnButtonCancelClicked);
		}
		
        /// <summary>
        /// Routes are added before Build, so they already exist when the user can first press
        /// Connect. Clearing labelTarget hides its design-time placeholder text until the first
        /// OnWorking update.
        /// </summary>
        public PortScanDlg(String host1, String host2, String caiIPRadio1, String caiIPRadio2, String caiIPReceiver1, String caiIPReceiver2)
        {
            this.host1 = host1;
            this.host2 = host2;
            this.caiIPRadio1 = caiIPRadio1;
            this.caiIPRadio2 = caiIPRadio2;
            this.caiIPReceiver1 = caiIPReceiver1;
            this.caiIPReceiver2 = caiIPReceiver2;

        	AddRoute();
        	this.Build();
            this.DeleteEvent += new Gtk.DeleteEventHandler(PortScanDlg_DeleteEvent);
            labelTarget.Text = string.Empty;

        }

        /// <summary>
        /// Closing the window from the title bar follows the same full shutdown as the Close
        /// button, including route deletion and Destroy.
        /// </summary>
        private void PortScanDlg_DeleteEvent(object o, Gtk.DeleteEventArgs args)
        {
            CloseWindow();
        }

        /// <summary>
        /// Raised from CloseThread on the thread that called CloseWindow(true), which is the GTK
        /// thread here. It stops the worker thread and then destroys the dialog.
        /// </summary>
        private void conx_OnCloseThread()
        {
            if (portscan != null) portscan.Abort();

            Destroy();
        }

        
        /// <summary>
        /// Appends a line stamped with the time since the previous line, using the Seconds and
        /// Milliseconds components. For example, 12,500,000 ticks is 1.25 s and is shown as
        /// "1s250ms: ". Because only these components are used, whole minutes drop out of the
        /// stamp.
        /// </summary>
        private void UpdateText(string text)
        {
        	Gtk.Application.Invoke(delegate
            {
                if (_threadAlive)
                {
                    long current = DateTime.Now.Ticks;
                    long nano = current - initialTime;
                    initialTime = current;
                    TimeSpan ts = new TimeSpan(nano);
                    textviewResults.Buffer.Text += ts.Seconds + "s" + ts.Milliseconds + "ms: " + text + "\n";
                }
            });
        }

        /// <summary>
        /// Restarts a scan. Unsubscribing first keeps the old Conx's late callbacks away from the
        /// UI. CloseWindow(false) then aborts that Conx without destroying the dialog or deleting
        /// the routes.
        /// </summary>
        protected virtual void OnButtonStartClicked (object sender, EventArgs e)
		{
        	buttonStart.Sensitive = false;
        	
        	_threadAlive = false;
            if (conx != null) 
            {
	            conx.OnError -= conx_OnError;
				conx.OnCloseThread -= conx_OnCloseThread;
				conx.OnResult -= conx_OnResult;
				conx.OnWorking -= conx_OnWorking;
				conx.OnFinishWork -= conx_OnFinishWork;
            }
            CloseWindow(false);
            
			textviewResults.Buffer.Clear();
            Send();
		}

		protected virtual void OnEventbox1EnterNotifyEvent (object o, Gtk.EnterNotifyEventArgs args)
		{
			GdkWindow.Cursor = new Gdk.Cursor(CursorType.Hand1);
		}

		protected virtual void OnEventbox1LeaveNotifyEvent (object o, Gtk.LeaveNotifyEventArgs args)
		{
			GdkWindow.Cursor = new Gdk.Cursor(CursorType.Arrow);
		}

		/// <summary>
		/// Opens the help dialog through Invoke, so its modal Run starts after this button-press
		/// handler has returned.
		/// </summary>
		protected virtual void OnEventbox1ButtonPressEvent (object o, Gtk.ButtonPressEventArgs args)
		{			
			Gtk.Application.Invoke(delegate {				
				WhatIsWrongDlg dlg = new WhatIsWrongDlg("Be aware that some ports might not answer to the attempts to " +
						"connect to them due to any reason listed below:" + 
						"\n\n1. The computer's firewall is turned on. If that's the case, please disable it." + 
						"\n2. Other processes running in this machine can be using the ports that the " +
						"application will try to connect to." +
						"\n3. Some ports might not be enabled by the computer's administrator." +
						"\n4. Check if the CAI Network ID matches the CAI Network ID in the radio (check with CPS)." +
						"\n5. Check if the frequency Tx and Rx match in the radios (check with CPS).");
				dlg.Title = "Check in advance";
        		dlg.Run();
				dlg.Destroy();
			});
		}
		

        /// <summary>
        /// Each run gets a fresh Conx aimed at the two receiver addresses, which also resets the
        /// abort flag.
        /// </summary>
        private void Send()
        {
            initialTime = DateTime.Now.Ticks;
            conx = new Conx(caiIPReceiver1, caiIPReceiver2);
            conx.OnResult += conx_OnResult;
            conx.OnError += conx_OnError;
            conx.OnCloseThread += conx_OnCloseThread;
            conx.OnWorking += conx_OnWorking;
            conx.OnFinishWork += conx_OnFinishWork;
			if(portscan != null)
			{
				// Join blocks the GTK thread until the previous worker leaves ConnectPorts. Its
				// abort flag is already set, so this wait lasts at most the current attempt plus
				// its pause.
				portscan.Join();
				portscan.Abort();
			}
			
			
			portscan = new Thread(new ThreadStart(
			                            conx.ConnectPorts));
			_threadAlive = true;
			portscan.Start();
			// The button is enabled again as soon as the new thread starts, so a second click
			// restarts the scan while the current one is still running.
			buttonStart.Sensitive = true;
        }

        private void conx_OnFinishWork()
        {
            Gtk.Application.Invoke(delegate {
                      labelTarget.Visible = true;
                      labelTarget.Text = "Port Connect finished.";
                      });
        }

        private void conx_OnWorking(int port, bool result)
        {
            Gtk.Application.Invoke(delegate {
                      labelTarget.Visible = true;
                      labelTarget.Text = String.Format(LabelTargetTag, port.ToString());
                      });
        }

        /// <summary>
        /// Only a SocketException rethrown by PortConnect (address already in use) reaches this
        /// handler as a socket error. Any other exception is reported with the generic message.
        /// </summary>
        private void conx_OnError(Exception exception, int port)
        {
            string message = string.Empty;
            if (exception is SocketException)
            {
		        message = "Port " + port + " is being used by another process.";
	        }
	        else
	        {
		        message = "Port " + port + " with problems.";
	        }
	        UpdateText(message);
        }

        private void conx_OnResult(int port, bool result)
        {
            string message = string.Empty;
	        if (result)
	        {
		        message = "Port " + port + " is OK.";
	        }
	        else
	        {
		        message = "Port " + port + " is NOT OK.";
	        }
	        UpdateText(message);
        }

        protected virtual void OnButtonCancelClicked (object sender, EventArgs e)
		{
			CloseWindow();
		}
        
        private void CloseWindow()
        {
        	CloseWindow(true);
        }

        /// <summary>
        /// Routes are deleted only on a real close (callCloseCallback true). A restart keeps the
        /// routes that the constructor added.
        /// </summary>
        private void CloseWindow(bool callCloseCallback)
        {
        	if(conx != null)
        	{
        		conx.CloseThread(callCloseCallback);
        	}		
			if (callCloseCallback)
				DelRoute();
        }
		        
        /// <summary>
        /// Adds four single-address routes in crossed pairs. Radio 1 and receiver 1 go through
        /// host2, and radio 2 and receiver 2 go through host1.
        /// </summary>
        private void AddRoute()
        {
			string externalHost = this.host2;
			
			Util.AddRoute(this.caiIPRadio1, HOST_MASK, externalHost, false);
			externalHost = this.host1;
            Util.AddRoute(this.caiIPRadio2, HOST_MASK, externalHost, false);

            externalHost = this.host2;
            Util.AddRoute(this.caiIPReceiver1, HOST_MASK, externalHost, false);

            externalHost = this.host1;
            Util.AddRoute(this.caiIPReceiver2, HOST_MASK, externalHost, false);
        }
        
        /// <summary>
        /// Removes the same four single-address routes that AddRoute created, using the same mask.
        /// </summary>
        private void DelRoute()
        {
            Util.DeleteRoute(this.caiIPRadio1, HOST_MASK, false);
            Util.DeleteRoute(this.caiIPRadio2, HOST_MASK, false);
            Util.DeleteRoute(this.caiIPReceiver1, HOST_MASK, false);
            Util.DeleteRoute(this.caiIPReceiver2, HOST_MASK, false);
        }
        
	}
}
