/*
 * Lets the user pick a known radio as an ARS server, query a numeric range of radio IDs through
 * it, and hand the selected replies back to the caller. Choosing a combo entry reconnects the
 * shared ArsController to that radio's address and loads the IDs to ignore. Search then starts a
 * worker thread that sends one query per ID. Registration or authentication replies arrive on
 * controller callbacks and are marshalled to the GTK thread, where new IDs become rows. Add builds
 * RadioInfo objects from the selected rows, raises OnCloseWindow, and closes the window, which
 * stops the worker and detaches from the controller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace ConfigAdvisor
{
    public class ArsWindow : Gtk.Window
    {
        private Gtk.Fixed fixed2;
        private Gtk.Label lblMsg;
        private Gtk.Label lblRange;
        private Gtk.Entry txtRangeIni;
        private Gtk.Label lblTo;
        private Gtk.Entry txtRangeEnd;
        private Gtk.Button btnSearch;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TreeView treeview2;
        private Gtk.Button btnAdd;
        private Gtk.Button button40;
        private Gtk.Label lblQuery;
        private Gtk.Label lblMsgArsServ;
        private Gtk.ComboBox cmBoxRadios;

        /// <summary>
        /// Accumulates the RadioInfo objects built by OnBtnAddClicked; it is never cleared, so it
        /// holds only what this window instance added.
        /// </summary>
        private List<Garlevik.RadioInfo> _radios = new List<Garlevik.RadioInfo>();
        /// <summary>
        /// Replaced by a fresh store on every search, so each search starts with an empty list of
        /// rows.
        /// </summary>
        Gtk.ListStore radioListStore = new Gtk.ListStore(typeof(string));
        /// <summary>
        /// Parallel to the rows of radioListStore: both are appended together in
        /// ars_OnMessageReceived and reset together in OnBtnSearchClicked, so a row index is also
        /// an index into this list.
        /// </summary>
        private List<string> _ids = new List<string>();
        /// <summary>
        /// IDs already present in the chosen radio's network, as filled by RadioIDsInNetwork;
        /// replies for these IDs are not listed.
        /// </summary>
        private List<string> localRadiosIDs = new List<string>();
        /// <summary>
        /// Upper bound, exclusive, for the end of the search range in ValidateRange.
        /// </summary>
        private const int ARSLIMIT = 16776415;
        /// <summary>
        /// Network IDs of the radio picked in the combo; they are sent with each query and copied
        /// into every RadioInfo that Add creates.
        /// </summary>
        private byte _caiNetID;
        private byte _caiGroupNetID;
        /// <summary>
        /// Format string for lblQuery; {0} receives the ID currently being queried.
        /// </summary>
        private string lblMsgTag = "Querying {0}...";

        /// <summary>
        /// At most one search thread is kept; a new search or closing the window aborts the
        /// previous one.
        /// </summary>
        private Thread _arsThread = null;
        private RadioController _radioController = null;
        /// <summary>
        /// Looks up combo entries by their DeviceName text, since the combo itself stores only
        /// strings.
        /// </summary>
        private Dictionary<string, Garlevik.RadioInfo> map;

        public delegate void GetSelectedItemsDelegate(List<Garlevik.RadioInfo> radios);

        /// <summary>
        /// Everything except the combo starts disabled. Picking a radio enables the range fields,
        /// and a positive end value then enables Search. The tree shows model column 0 as text and
        /// allows several rows to be selected for Add.
        /// </summary>
        public ArsWindow(List<Garlevik.RadioInfo> radios, RadioController rController) :
            base(Gtk.WindowType.Toplevel)
        {
            this.Build();
            this._radioController = rController;
            // Linux as been modified using controls from Gtk#
            btnSearch.Sensitive = false;
            lblQuery.Visible = false;
            btnAdd.Sensitive = false;
            txtRangeIni.Sensitive = false;
            txtRangeEnd.Sensitive = false;
            var column = new Gtk.TreeViewColumn();
            column.Title = "Radio ID";
            var cellr = new Gtk.CellRendererText();
            column.PackStart(cellr, true);
            column.AddAttribute(cellr, "text", 0);
            treeview2.Selection.Mode = Gtk.SelectionMode.Multiple;
            treeview2.AppendColumn(column);

            txtRangeIni.Changed += OnTxtRangeIniChanged;
            txtRangeEnd.Changed += OnTxtRangeEndChanged;
            DeleteEvent += this.OnDeleteEvent;

            FillCombo(radios);
        }

        /// <summary>
        /// Raised by OnBtnAddClicked with the accumulated list just before the window closes;
        /// closing by other means does not raise it.
        /// </summary>
        public event GetSelectedItemsDelegate OnCloseWindow;

        /// <summary>
        /// Lays out every widget at fixed pixel coordinates inside a Gtk.Fixed, so moving or
        /// resizing one control means editing its X/Y values here. The click and combo handlers are
        /// wired at the end; the constructor wires the entry and delete handlers after this
        /// returns.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            this.WidthRequest = 310;
            this.HeightRequest = 359;
            this.Name = "ConfigAdvisor.ArsWindow";
            this.Title = Mono.Unix.Catalog.GetString("Locate via ARS");
            this.Icon = Gdk.Pixbuf.LoadFromResource("ConfigAdvisor.img.radio.ico");
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Resizable = false;
            this.AllowGrow = false;

            this.fixed2 = new Gtk.Fixed();
            this.fixed2.Name = "fixed2";
            this.fixed2.HasWindow = false;

            this.lblMsg = new Gtk.Label();
            this.lblMsg.WidthRequest = 295;
            this.lblMsg.HeightRequest = 33;
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.LabelProp = Mono.Unix.Catalog.GetString("<b>NOTE: Other ARS registration requests may arrive while this window is open.</b>");
            this.lblMsg.UseMarkup = true;
            this.lblMsg.Wrap = true;
            this.fixed2.Add(this.lblMsg);
            Gtk.Fixed.FixedChild w1 = (Gtk.Fixed.FixedChild)this.fixed2[this.lblMsg];
            w1.X = 7;
            w1.Y = 88;

            this.lblRange = new Gtk.Label();
            this.lblRange.Name = "lblRange";
            this.lblRange.LabelProp = Mono.Unix.Catalog.GetString("Range :");
            this.fixed2.Add(this.lblRange);
            Gtk.Fixed.FixedChild w2 = (Gtk.Fixed.FixedChild)this.fixed2[this.lblRange];
            w2.X = 7;
            w2.Y = 57;

            this.txtRangeIni = new Gtk.Entry();
            this.txtRangeIni.CanFocus = true;
            this.txtRangeIni.Name = "txtRangeIni";
            this.txtRangeIni.IsEditable = true;
            this.txtRangeIni.WidthChars = 8;
            this.txtRangeIni.MaxLength = 8;
            this.txtRangeIni.InvisibleChar = '●';
            this.fixed2.Add(this.txtRangeIni);
            Gtk.Fixed.FixedChild w3 = (Gtk.Fixed.FixedChild)this.fixed2[this.txtRangeIni];
            w3.X = 52;
            w3.Y = 54;

            this.lblTo = new Gtk.Label();
            this.lblTo.Name = "lblTo";
            this.lblTo.LabelProp = Mono.Unix.Catalog.GetString("to");
            this.fixed2.Add(this.lblTo);
            Gtk.Fixed.FixedChild w4 = (Gtk.Fixed.FixedChild)this.fixed2[this.lblTo];
            w4.X = 113;
            w4.Y = 57;

            this.txtRangeEnd = new Gtk.Entry();
            this.txtRangeEnd.CanFocus = true;
            this.txtRangeEnd.Name = "txtRangeEnd";
            this.txtRangeEnd.IsEditable = true;
            this.txtRangeEnd.WidthChars = 8;
            this.txtRangeEnd.MaxLength = 8;
            this.txtRangeEnd.InvisibleChar = '●';
            this.fixed2.Add(this.txtRangeEnd);
            Gtk.Fixed.FixedChild w5 = (Gtk.Fixed.FixedChild)this.fixed2[this.txtRangeEnd];
            w5.X = 128;
            w5.Y = 54;

            this.btnSearch = new Gtk.Button();
            this.btnSearch.WidthRequest = 90;
            this.btnSearch.HeightRequest = 30;
            this.btnSearch.CanFocus = true;
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.UseUnderline = true;
            Gtk.Alignment searchAlign = new Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
            Gtk.HBox searchBox = new Gtk.HBox();
            searchBox.Spacing = 2;
            Gtk.Image searchImage = new Gtk.Image();
            searchImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-find", Gtk.IconSize.Menu);
            searchBox.Add(searchImage);
            Gtk.Label searchLabel = new Gtk.Label();
            searchLabel.LabelProp = Mono.Unix.Catalog.GetString("_Search");
            searchLabel.UseUnderline = true;
            searchBox.Add(searchLabel);
            searchAlign.Add(searchBox);
            this.btnSearch.Add(searchAlign);
            this.fixed2.Add(this.btnSearch);
            Gtk.Fixed.FixedChild w6 = (Gtk.Fixed.FixedChild)this.fixed2[this.btnSearch];
            w6.X = 212;
            w6.Y = 50;

            this.GtkScrolledWindow = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow.WidthRequest = 295;
            this.GtkScrolledWindow.HeightRequest = 160;
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
            this.treeview2 = new Gtk.TreeView();
            this.treeview2.CanFocus = true;
            this.treeview2.Name = "treeview2";
            this.GtkScrolledWindow.Add(this.treeview2);
            this.fixed2.Add(this.GtkScrolledWindow);
            Gtk.Fixed.FixedChild w7 = (Gtk.Fixed.FixedChild)this.fixed2[this.GtkScrolledWindow];
            w7.X = 7;
            w7.Y = 133;

            this.btnAdd = new Gtk.Button();
            this.btnAdd.WidthRequest = 0;
            this.btnAdd.HeightRequest = 30;
            this.btnAdd.CanFocus = true;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.UseUnderline = true;
            Gtk.Alignment addAlign = new Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
            Gtk.HBox addBox = new Gtk.HBox();
            addBox.Spacing = 2;
            Gtk.Image addImage = new Gtk.Image();
            addImage.Pixbuf = Gdk.Pixbuf.LoadFromResource("ConfigAdvisor.img.add.png");
            addBox.Add(addImage);
            Gtk.Label addLabel = new Gtk.Label();
            addLabel.LabelProp = Mono.Unix.Catalog.GetString("_Add Selected Items");
            addLabel.UseUnderline = true;
            addBox.Add(addLabel);
            addAlign.Add(addBox);
            this.btnAdd.Add(addAlign);
            this.fixed2.Add(this.btnAdd);
            Gtk.Fixed.FixedChild w8 = (Gtk.Fixed.FixedChild)this.fixed2[this.btnAdd];
            w8.X = 7;
            w8.Y = 304;

            this.button40 = new Gtk.Button();
            this.button40.WidthRequest = 54;
            this.button40.HeightRequest = 30;
            this.button40.CanFocus = true;
            this.button40.Name = "button40";
            this.button40.UseUnderline = true;
            this.button40.Label = Mono.Unix.Catalog.GetString("_Close");
            this.fixed2.Add(this.button40);
            Gtk.Fixed.FixedChild w9 = (Gtk.Fixed.FixedChild)this.fixed2[this.button40];
            w9.X = 249;
            w9.Y = 304;

            this.lblQuery = new Gtk.Label();
            this.lblQuery.Name = "lblQuery";
            // Placeholder text only; arsSearch_OnWorking overwrites it from lblMsgTag once queries
            // start.
            this.lblQuery.LabelProp = Mono.Unix.Catalog.GetString("Querying 16776415...");
            this.fixed2.Add(this.lblQuery);
            Gtk.Fixed.FixedChild w10 = (Gtk.Fixed.FixedChild)this.fixed2[this.lblQuery];
            w10.X = 197;
            w10.Y = 57;

            this.lblMsgArsServ = new Gtk.Label();
            this.lblMsgArsServ.Name = "lblMsgArsServ";
            this.lblMsgArsServ.LabelProp = Mono.Unix.Catalog.GetString("Select ARS Server Radio:");
            this.fixed2.Add(this.lblMsgArsServ);
            Gtk.Fixed.FixedChild w11 = (Gtk.Fixed.FixedChild)this.fixed2[this.lblMsgArsServ];
            w11.X = 7;
            w11.Y = 20;

            this.cmBoxRadios = Gtk.ComboBox.NewText();
            this.cmBoxRadios.WidthRequest = 150;
            this.cmBoxRadios.Name = "cmBoxRadios";
            this.fixed2.Add(this.cmBoxRadios);
            Gtk.Fixed.FixedChild w12 = (Gtk.Fixed.FixedChild)this.fixed2[this.cmBoxRadios];
            w12.X = 151;
            w12.Y = 17;

            this.Add(this.fixed2);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            this.DefaultWidth = 310;
            this.DefaultHeight = 336;
            this.Show();
            this.btnSearch.Clicked += new System.EventHandler(this.OnBtnSearchClicked);
            this.btnAdd.Clicked += new System.EventHandler(this.OnBtnAddClicked);
            this.button40.Clicked += new System.EventHandler(this.OnBtnCloseClicked);
            this.cmBoxRadios.Changed += new System.EventHandler(this.OnComboRadiosChanged);
        }

        /// <summary>
        /// Each DeviceName becomes both a combo entry and a map key, so a repeated DeviceName makes
        /// Dictionary.Add throw an ArgumentException.
        /// </summary>
        private void FillCombo(List<Garlevik.RadioInfo> radios)
        {
            map = new Dictionary<string, Garlevik.RadioInfo>();
            foreach (Garlevik.RadioInfo m in radios)
            {
                cmBoxRadios.AppendText(m.DeviceName);
                map.Add(m.DeviceName, m);
            }
        }

        /// <summary>
        /// The model and _ids are reset even when validation fails, so an invalid range still
        /// clears the previous results.
        /// </summary>
        protected virtual void OnBtnSearchClicked(object sender, System.EventArgs e)
        {
            radioListStore = new Gtk.ListStore(typeof(string));
            this._ids = new List<string>();
            this.treeview2.Model = radioListStore;
            int start = 0, end = 0;

            if (ValidateRange(txtRangeIni.Text, txtRangeEnd.Text, out start, out end))
            {
                // Linux as been modified using controls from Gtk#
                btnSearch.Visible = false;
                lblQuery.Visible = true;

                ArsSearch s = new ArsSearch();
                s.Start = start;
                s.End = end;
                s.CAINetworkID = this._caiNetID;
                s.OnWorking += new ArsSearch.Working(arsSearch_OnWorking);
                // Stops a search that is still running so that two threads never send queries at
                // the same time.
                if (this._arsThread != null)
                {   
                    this._arsThread.Abort();
                }
                // SendQueries runs off the GTK thread. It reports progress through OnWorking,
                // which arsSearch_OnWorking marshals back with Gtk.Application.Invoke.
                this._arsThread = new Thread(s.SendQueries);
                this._arsThread.Start();
            }

        }

        /// <summary>
        /// Each selected path is turned into a row index and then into the ID string stored at that
        /// index in _ids. Example: the third row gives path "2", so pos is 2 and _ids[2] (say
        /// "105") becomes ri.ID 105. The other string fields are set empty and Type is UNKNOWN,
        /// because the reply carries only the ID.
        /// </summary>
        protected virtual void OnBtnAddClicked(object sender, System.EventArgs e)
        {
            Gtk.TreePath[] r  = treeview2.Selection.GetSelectedRows();
            if (r.Length <= 0)
            {
                Message.ShowMessage(this, Gtk.MessageType.Warning, "Config Advisor", Gtk.ButtonsType.Ok, Resources.MSG_ARS_SELECT_RADIO);
            }
            else
            {
                for (int i = 0; i < r.Length; i++)
                {
                    // The list store is flat, so each path's text is a single row index that
                    // int.Parse can read.
                    int pos = int.Parse(r[i].ToString());
                    Garlevik.RadioInfo ri = new Garlevik.RadioInfo();

                    ri.ID = int.Parse(this._ids[pos]);
                    ri.CaiNetworkID = this._caiNetID;
                    ri.CaiGroupNetworkID = this._caiGroupNetID;
                    ri.DeviceName = ri.CaiIPAddress + " / " + ri.ID;
                    ri.PnpDeviceID = string.Empty;
                    ri.Service = string.Empty;
                    ri.DriverPath = string.Empty;
                    ri.InfName = string.Empty;
                    ri.Type = Garlevik.RadioType.UNKNOWN;

                    this._radios.Add(ri);
                }
                // Subscribers receive the list before Destroy runs.
                if (OnCloseWindow != null)
                    OnCloseWindow(this._radios);
                CloseWindow();
            }
        }

        protected virtual void OnBtnCloseClicked(object sender, System.EventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// Strips the entry text through Util.IntOnly on every edit. Unlike the end field, this
        /// value does not affect whether Search is enabled.
        /// </summary>
        protected virtual void OnTxtRangeIniChanged(object sender, System.EventArgs e)
        {
            {
                txtRangeIni.Text = Garlevik.Util.IntOnly(txtRangeIni.Text);
            }
        }

        /// <summary>
        /// Search is enabled only while the end value parses to a number above zero and a combo
        /// entry is selected. An empty field makes TryParse leave aux at 0, which disables the
        /// button.
        /// </summary>
        protected virtual void OnTxtRangeEndChanged(object sender, System.EventArgs e)
        {
            {
                txtRangeEnd.Text = Garlevik.Util.IntOnly(txtRangeEnd.Text);
                
                int aux = 0;
                int.TryParse(txtRangeEnd.Text, out aux);
                
                btnSearch.Sensitive = aux > 0 && cmBoxRadios.Active != -1;
            }
        }

        protected virtual void OnDeleteEvent(object o, Gtk.DeleteEventArgs args)
        {
            CloseWindow();
        }

        /// <summary>
        /// Raised by ArsController, which may run on another thread, so the UI work is posted to
        /// the GTK main loop. The exception's Message is shown, and the range fields and Search are
        /// disabled until a radio is chosen again.
        /// </summary>
        private void ARS_OnError(object obj)
        {
            Gtk.Application.Invoke(delegate
            {
                ChangedVisibility(false);
                Message.ShowMessage(this, Gtk.MessageType.Error, "ARS Error", Gtk.ButtonsType.Ok, ((Exception)obj).Message);
            });
        }

        private void ChangedVisibility(bool show)
        {
            txtRangeIni.Sensitive = show;
            txtRangeEnd.Sensitive = show;
            btnSearch.Sensitive =  show;
        }

        /// <summary>
        /// Handlers are attached before Connect, so they stay attached even if Connect throws; the
        /// next DisconnectARS removes them. On failure the range inputs are disabled again.
        /// </summary>
        private void ConnectARS(string ip) 
        {
            try
            {
                Garlevik.Ars.Controller.ArsController.Instance.OnMessageReceived += new Garlevik.Ars.Controller.ArsController.ReceiveMessageDelegate(ars_OnMessageReceived);
                Garlevik.Ars.Controller.ArsController.Instance.OnError += new Garlevik.Ars.Controller.ArsController.ErrorDelegate(ARS_OnError);
                Garlevik.Ars.Controller.ArsController.Instance.Connect(ip, Resources.ARS_PORT);
            }
            catch (Exception)
            {
                ChangedVisibility(false);
                Message.ShowMessage(this, Gtk.MessageType.Error, "ARS Connection Error", Gtk.ButtonsType.Ok, Resources.MSG_ARS_CONN_ERROR);
            }
        }

        /// <summary>
        /// Called from the worker thread before each query. When start equals end, the final ID is
        /// about to be sent, so Search reappears and the progress label hides. Example: range 10–12
        /// shows "Querying 10...", then "Querying 11...", and Search is restored at 12. For a
        /// one-ID range the label is never updated.
        /// </summary>
        private void arsSearch_OnWorking(int start, int end)
        {
            Gtk.Application.Invoke(delegate
            {
                if (start == end)
                {
                    btnSearch.Visible = true;
                    lblQuery.Visible = false;
                }
                else
                    lblQuery.Text = String.Format(this.lblMsgTag, start);
            });
        }

        /// <summary>
        /// Only Registration and AuthenticationResponse PDUs are handled. Their payload is a length
        /// byte followed by that many ASCII characters. Example: payload {3,'1','0','5'} gives
        /// length 3 and the ID string "105". Payloads that are empty or shorter than their declared
        /// length are ignored.
        /// </summary>
        private void ars_OnMessageReceived(Garlevik.Ars.ArsMessage message, object state)
        {
            switch (message.PduType)
            {
                // Linux as been modified using controls from Gtk#
                case Garlevik.Ars.ArsPduTypeEnum.Registration:
                case Garlevik.Ars.ArsPduTypeEnum.AuthenticationResponse:
                    if (message.Payload == null || message.Payload.Length < 1)
                        break;
                    int length = message.Payload[0];
                    if (length > message.Payload.Length - 1)
                        break;
                    ASCIIEncoding enc = new ASCIIEncoding();
                    string s = enc.GetString(message.Payload, 1, length);
                    // Linux as been modified using controls from Gtk#
                    Gtk.Application.Invoke(delegate
                    {
                        // Drops an ID that is already listed in this search or already known to
                        // the local network, so a radio that answers twice appears only once.
                        if (!this._ids.Contains(s) && !this.localRadiosIDs.Contains(s))
                        {
                            // The row text is prefixed for display, but _ids keeps the bare ID so
                            // that OnBtnAddClicked can parse it.
                            radioListStore.AppendValues("Radio ID " + s);
                            this._ids.Add(s);
                            this.treeview2.Model = radioListStore; 
                            this.btnAdd.Sensitive = true; 
                        }
                    });
                    break;
            }
        }

        /// <summary>
        /// Both strings must parse, end must not be below start, and end must stay below ARSLIMIT.
        /// Example: "10" and "12" gives start 10, end 12, and true. "12" and "10" shows the error
        /// box and returns false. Text that does not parse returns false with no message.
        /// </summary>
        private bool ValidateRange(string first, string last, out int start, out int end)
        {
            bool result = false;
            start = end = 0;
            if (int.TryParse(first, out start) && int.TryParse(last, out end))
            {
                if (end >=  start && end < ARSLIMIT) 
                {
                    result = true;
                }
                else
                {
                    // Linux as been modified using controls from Gtk#
                    Message.ShowMessage(Gtk.MessageType.Error, "Invalid Range", Gtk.ButtonsType.Ok, "Range is not valid.");
                }
            }
            return result;
        }

        /// <summary>
        /// Destroy is in finally, so the window is torn down even if aborting the thread or
        /// disconnecting throws; those exceptions are discarded.
        /// </summary>
        private void CloseWindow()
        {
            try
            {
                if (this._arsThread != null && this._arsThread.IsAlive)
                {
                    this._arsThread.Abort();
                    
                }
                DisconnectARS();
            }
            catch (Exception)
            {
            }
            finally
            {
                this.Destroy();
            }
        }

        /// <summary>
        /// Removes this window's handlers from the shared controller instance before disconnecting.
        /// It also runs before every new connection, so switching radios does not attach the
        /// handlers twice.
        /// </summary>
        private void DisconnectARS()
        {
            Garlevik.Ars.Controller.ArsController.Instance.OnMessageReceived -= new Garlevik.Ars.Controller.ArsController.ReceiveMessageDelegate(ars_OnMessageReceived);
            Garlevik.Ars.Controller.ArsController.Instance.OnError -= new Garlevik.Ars.Controller.ArsController.ErrorDelegate(ARS_OnError);
            Garlevik.Ars.Controller.ArsController.Instance.Disconnect();
        }

        /// <summary>
        /// The worker that walks the ID range. Start serves as the loop counter and is advanced in
        /// place, so an instance can run once only.
        /// </summary>
        protected class ArsSearch
        {
            public event Working OnWorking;

            public int Start { get; set; }
            public int End { get; set; }
            public byte CAINetworkID { get; set; }

            public ArsSearch()
            { 
            }

            /// <summary>
            /// The loop sends one query per ID from Start through End inclusive, with a 200 ms
            /// pause after each. Example: range 10–12 sends three queries and takes about 600 ms.
            /// Because it is a do-while loop, at least one query is sent, but ValidateRange already
            /// ensures End is not below Start.
            /// </summary>
            public void SendQueries()
            {
                do
                {
                    if (this.OnWorking != null)
                        this.OnWorking(this.Start, this.End);
                    Garlevik.Ars.Controller.ArsController.Instance.SendQuery(this.Start, this.CAINetworkID);
                    Thread.Sleep(200);
                    this.Start++;

                } while (this.Start <= this.End);
            }

            public delegate void Working(int start, int end);
        }

        /// <summary>
        /// Switching radios reconnects the controller to the new radio's peripheral IP address and
        /// reloads the IDs to ignore. The network IDs stored here apply to later searches and to
        /// added radios. A radio with no peripheral address connects with an empty string.
        /// </summary>
        protected virtual void OnComboRadiosChanged(object sender, System.EventArgs e)
        {
            if (cmBoxRadios.Active != -1)
            {
                txtRangeIni.Sensitive = true;
                txtRangeEnd.Sensitive = true;
                string str_item = cmBoxRadios.ActiveText;
                Garlevik.RadioInfo selectedRadio;
                if (map.TryGetValue(str_item, out selectedRadio))
                {
                    DisconnectARS();
                    string ipaddress = selectedRadio.PeripheralIPAddress != null ?
                                    selectedRadio.PeripheralIPAddress.ToString() : string.Empty;
                    this._caiNetID = selectedRadio.CaiNetworkID;
                    this._caiGroupNetID = selectedRadio.CaiGroupNetworkID;
                    // Passed by ref, so the call can fill or replace the list that
                    // ars_OnMessageReceived uses to filter replies.
                    this._radioController.RadioIDsInNetwork(selectedRadio.CaiNetworkID, ref localRadiosIDs);
                    ConnectARS(ipaddress);
                }
            }
        }
    }

}
