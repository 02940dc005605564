using Gtk;
using Mono.Unix;
using Garlevik;
using Garlevik.Tmp;
using System;
using System.Collections.Generic;

namespace ConfigAdvisor
{
    public partial class MessageWindow : Gtk.Window
    {
        // The column of the list store holding the radio
        private const int RADIO_POSITION = 1;
        // True when the message goes to a group
        private bool groupMessage;
        // The radio the message is sent from
        private RadioInfo selectedRadio;
        // Map from combo text to radio
        private Dictionary<string, RadioInfo> map;
        // Delegate to call to show error information
        private ErrorDelegate ShowInformation;

        /// <summary>
        /// Auto build gui
        /// </summary>
        protected virtual void Build()
        {
            // This must run before any widget is created.
            Stetic.Gui.Initialize(this);

            // Window configuration
            WidthRequest = 275;
            HeightRequest = 250;
            CanFocus = true;
            // Name
            Name = "ConfigAdvisor.MessageWindow";
            // Set the title of the window
            Title = Catalog.GetString("Message");
            // The name must match the embedded resource name, or the load fails.
            Icon = Gdk.Pixbuf.LoadFromResource("ConfigAdvisor.img.radio.ico");
            // Set the position of the window
            WindowPosition = WindowPosition.CenterAlways;
            // Set the window as modal
            Modal = true;
            // Set as not resizable
            Resizable = false;
            // Window can not grow
            AllowGrow = false;

            // -> fixed
            fixed1 = new Gtk.Fixed();
            fixed1.Name = "fixed1";
            fixed1.HasWindow = false;

            // label2
            label2 = new Gtk.Label();
            label2.Name = "label2";
            label2.LabelProp = Catalog.GetString("Type the message here:");
            // label2 put on x and y
            fixed1.Add(label2);
            Fixed.FixedChild w5 = ((Fixed.FixedChild) (fixed1[label2]));
            w5.X = 20;
            w5.Y = 75;

            // label1
            label1 = new Gtk.Label();            
            label1.Name = "label1";
            label1.LabelProp = Catalog.GetString("Select the destination radio:");
            // label1 put on x and y
            fixed1.Add(label1);
            Fixed.FixedChild w7 =  ((Fixed.FixedChild) (fixed1[label1]));
            w7.X = 20;
            w7.Y = 20;

            // comboRadios
            comboRadios = ComboBox.NewText();
            comboRadios.WidthRequest = 235;
            comboRadios.Name = "comboRadios";
            //comboRadios put on x and y
            fixed1.Add(comboRadios);
            Fixed.FixedChild w9 = ((Fixed.FixedChild) (fixed1[comboRadios]));
            w9.X = 20;
            w9.Y = 40;

            // entryMessage
            entryMessage = new Gtk.Entry();
            // Keep this hint in step with MaxLength below.
            entryMessage.TooltipMarkup = "Up to 25 characters";
            entryMessage.WidthRequest = 235;
            entryMessage.CanFocus = true;
            entryMessage.Name = "entryMessage";
            entryMessage.IsEditable = true;
            entryMessage.MaxLength = 25;
            entryMessage.InvisibleChar = '●';
            // entryMessage put on x and y
            fixed1.Add(entryMessage);
            Fixed.FixedChild w11 = ((Fixed.FixedChild) (fixed1[entryMessage]));
            w11.X = 20;
            w11.Y = 95;

            //label3
            label3 = new Gtk.Label();
            label3.Name = "label3";
            label3.LabelProp = Catalog.GetString("Port number:");
            // label3 put on x and y
            fixed1.Add(label3);
            Fixed.FixedChild w10 = ((Fixed.FixedChild)(fixed1[label3]));
            w10.X = 20;
            w10.Y = 130;

            // entryPort
            entryPort = new Gtk.Entry();
            entryPort.WidthRequest = 50;
            entryPort.CanFocus = true;
            entryPort.Name = "entryPort";
            // Default port. OnEntryPortChanged keeps user edits between 1 and 65535.
            entryPort.Text = Catalog.GetString("4007");
            entryPort.IsEditable = true;
            entryPort.InvisibleChar = '●';
            // entryPort put on x and y
            fixed1.Add(entryPort);
            Fixed.FixedChild w12 = ((Fixed.FixedChild)(fixed1[entryPort]));
            w12.X = 21;
            w12.Y = 150;

            // entryGroupID
            entryGroupID = new Gtk.Entry();
            entryGroupID.WidthChars = 8;
            // Eight digits cap the value at 99,999,999, which is below int.MaxValue, so
            // int.TryParse in OnEntryGroupIDChanged never overflows.
            entryGroupID.MaxLength = 8;
            entryGroupID.CanFocus = true;
            entryGroupID.Name = "entryGroupID";
            entryGroupID.IsEditable = true;
            entryGroupID.InvisibleChar = '●';
            // entryGroupID put on x and y
            fixed1.Add(entryGroupID);
            // Same spot as comboRadios. BuildScreen shows only one of the two.
            Fixed.FixedChild w14 = ((Fixed.FixedChild)(fixed1[entryGroupID]));
            w14.X = 20;
            w14.Y = 40;

            // hseparator1
            hseparator1 = new Gtk.HSeparator();
            hseparator1.WidthRequest = 270;
            hseparator1.Name = "hseparator1";
            // hseparator1 put on x and y
            fixed1.Add(hseparator1);
            Fixed.FixedChild w17 = ((Fixed.FixedChild)(fixed1[hseparator1]));
            w17.X = 1;
            w17.Y = 200;

            // button2
            button2 = new Gtk.Button();
            button2.WidthRequest = 65;
            button2.CanFocus = true;
            button2.Name = "button2";
            button2.UseUnderline = true;
            button2.Label = Catalog.GetString("_Close");
            // button2 put on x and y
            fixed1.Add(button2);
            Fixed.FixedChild w15 = ((Fixed.FixedChild)(fixed1[button2]));
            w15.X = 204;
            w15.Y = 210;

            // button1
            button1 = new Gtk.Button();
            button1.WidthRequest = 65;
            // Send starts disabled. EnableSendButton turns it on once the needed fields are
            // filled.
            button1.Sensitive = false;
            button1.CanFocus = true;
            button1.Name = "button1";
            button1.UseUnderline = true;
            button1.Label = Catalog.GetString("_Send");
            // button1 put on x and y
            fixed1.Add(button1);
            Fixed.FixedChild w16 = ((Fixed.FixedChild)(fixed1[button1]));
            w16.X = 138;
            w16.Y = 210;

            // image23
            image23 = new Gtk.Image();
            image23.Name = "image23";
            image23.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-dialog-warning", Gtk.IconSize.Menu);
            // image23 put on x and y
            fixed1.Add(image23);
            Fixed.FixedChild w18 = ((Fixed.FixedChild)(fixed1[image23]));
            w18.X = 5;
            w18.Y = 215;

            // Create new eventbox2
            eventbox2 = new Gtk.EventBox();
            eventbox2.Name = "eventbox2";
            // Create new label4
            label4 = new Gtk.Label();
            label4.Name = "label4";
            label4.LabelProp = Catalog.GetString("<u><b><span foreground='blue'>Check in advance</span></b></u>");
            label4.UseMarkup = true;
            // label4 adding to eventbox2
            eventbox2.Add(label4);
            // eventbox2 adding top fixed1
            fixed1.Add(eventbox2);
            // define position (x = 22, y = 214) in fixed1 thought FixedChild
            Fixed.FixedChild w19 = ((Fixed.FixedChild)(fixed1[eventbox2]));
            w19.X = 22;
            w19.Y = 214;

            // MessageWindow adding fixed1
            Add(fixed1);
            // ShowAll makes both comboRadios and entryGroupID visible. BuildScreen hides one of
            // them later.
            if ((Child != null))
            {
                Child.ShowAll();
            }
            // default width that is exactly the size of the window
            DefaultWidth = 290;
            // default height that is exactly the size of the window
            DefaultHeight = 276;
            Show();

            #region events
            // Handlers are attached after the default texts are set, so the start-up values do not
            // fire them.
            comboRadios.Changed += new EventHandler(OnComboRadiosChanged);
            entryPort.Changed += new EventHandler(OnEntryPortChanged);
            entryGroupID.Changed += new EventHandler(OnEntryGroupIDChanged);
            button2.Clicked += new EventHandler(OnButton2Clicked);
            button1.Clicked += new EventHandler(OnButton1Clicked);
            eventbox2.EnterNotifyEvent += new EnterNotifyEventHandler(OnEventbox2EnterNotifyEvent);
            eventbox2.LeaveNotifyEvent += new LeaveNotifyEventHandler(OnEventbox2LeaveNotifyEvent);
            eventbox2.ButtonPressEvent += new ButtonPressEventHandler(OnEventbox2ButtonPressEvent);
            #endregion
        }

        /// <summary>
        /// Contructor of the Message Window
        /// </summary>
        /// <param name="selectedRadio">Radio the message is sent from</param>
        /// <param name="s1">ListStore containing radios</param>
        /// <param name="s2">ListStore containing radios</param>
        /// <param name="groupMessage">True to send the message to a group</param>
        public MessageWindow(RadioInfo selectedRadio, ListStore s1, ListStore s2, bool groupMessage): base(WindowType.Toplevel)
        {
            // Assigned in BuildScreen to SingleMessage or GroupMessage.
            ShowInformation = null;
            // The event to perform the fill combo
            EventHandler eventhandler = delegate
            {
                BuildScreen(selectedRadio, s1, s2, groupMessage);
            };

            // Call the window auto build method
            Build();

            // Set properties in relation to Gtk.Entry
            entryGroupID.WidthChars = 8;
            entryGroupID.MaxLength = 8;
            entryPort.TooltipText = "1 to 65535.";
            entryGroupID.TooltipText = "1 to 16776415.";

            // BuildScreen is queued on the main loop, so it runs after Build's ShowAll and Show.
            // Its Visible settings are therefore not overwritten.
            Application.Invoke(eventhandler);

            entryMessage.Changed += new EventHandler(OnEntryMessageChanged);
        }

        /// <summary>
        /// Build the window screeen
        /// </summary>
        /// <param name="selectedRadio">Radio the message is sent from</param>
        /// <param name="s1">List store containing radios</param>
        /// <param name="s2">List store containing radios</param>
        /// <param name="groupMessage">True to send the message to a group</param>
        private void BuildScreen(RadioInfo selectedRadio, ListStore s1, ListStore s2, bool groupMessage)
        {
            // Create a map to control comboRadio index
            map = new Dictionary<string, RadioInfo>();
            this.groupMessage = groupMessage;
            this.selectedRadio = selectedRadio;
            // Set button send as unclicable
            button1.Sensitive = false;
            if (groupMessage)
            {
                // Hide combo and show entryGroup
                comboRadios.Visible = false;
                entryGroupID.Visible = true;
                entryGroupID.GrabFocus();
                label1.LabelProp = "Inform the Group ID:";
                ShowInformation = GroupMessage;
            }
            else
            {
                // Show combo
                comboRadios.Visible = true;
                // Set focus on combo box
                comboRadios.GrabFocus();
                // Hide entryGroup
                entryGroupID.Visible = false;
                label1.LabelProp = "Select the destination radio:";
                ShowInformation = SingleMessage;
                // Both stores fill one map keyed by DeviceName. Dictionary.Add throws if a name
                // shows up twice, for example in both stores.
                FillCombo(selectedRadio, s1, map);
                FillCombo(selectedRadio, s2, map);   
            }            
        }
       
        /// <summary>
        /// Fill Combo
        /// </summary>
        /// <param name="s"></param>
        /// <param name="selectedRadio"></param>
        /// <param name="map"></param>
        private void FillCombo(RadioInfo selectedRadio, ListStore s, Dictionary<string, RadioInfo> map)
        {
            // Create a route controller
            RouteController routeCtrl = new RouteController();
            // The radio
            RadioInfo current;
            // Tree iterator
            TreeIter iter;
            // An empty store adds nothing.
            if (!s.GetIterFirst(out iter))
            {
                return;
            }
            do
            {
                // Get current radio
                current = (RadioInfo)s.GetValue(iter, RADIO_POSITION);
                if (current != null)
                {
                    // Selected radio mask
                    int currentMask = routeCtrl.GetMaskForRadio(selectedRadio);
                    // A zero mask skips the row, so no radio is listed.
                    if (currentMask != 0)
                    {
                        // Convert both current and selected radio in a number
                        int numOfCurrentRadio = Util.IPInNumber(current.CaiIPAddress.ToString());
                        int numOfSelectedRadio = Util.IPInNumber(selectedRadio.CaiIPAddress.ToString());
                        // Calculate network id for each radio using the mask
                        int networkIdForCurrent = numOfCurrentRadio & currentMask;
                        int networkIdForSelected = numOfSelectedRadio & currentMask;
                        // If the network ids are equal, the radios are in the same net
                        if (networkIdForCurrent == networkIdForSelected)
                        {
                            // Avoid adding the selected radio in combo
                            if (!current.DeviceName.Equals(selectedRadio.DeviceName))
                            {
                                // The combo text is the key OnButton1Clicked uses to find the
                                // radio again, so both lines must stay together.
                                comboRadios.AppendText(current.DeviceName);
                                map.Add(current.DeviceName, current);
                            }
                        }
                    }
                }
            } while (s.IterNext(ref iter));
        }

        /// <summary>
        /// Send message event
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">EventArgs</param>
        protected virtual void OnButton1Clicked(object sender, System.EventArgs e)
        {
            // Check for empty message
            if (string.IsNullOrEmpty(entryMessage.Text.Trim()))
            {
                Message.ShowMessage(this, MessageType.Error, "Empty message", ButtonsType.Ok, Resources.MSG_EMPTY_FIELD);
                // Writing the trimmed, now empty text back raises OnEntryMessageChanged, which
                // disables Send.
                entryMessage.Text = entryMessage.Text.Trim();
            }
            else
            {
                // Create tmp object in order to make call
                Tmp tmp = new Tmp(this.selectedRadio.CaiNetworkID, this.selectedRadio.CaiGroupNetworkID);
                // Destination ip
                string destinationIP = this.selectedRadio.PeripheralIPAddress.ToString();
                // The field holds digits only, and Send is enabled only when it is not empty.
                int port = Convert.ToInt32(entryPort.Text);
                // Radio ID
                int radioID = 0;
                // Check for port range
                if (port >= 0 && port <= 65535)
                {
                    try
                    {
                        // Connect to the source radio
                        tmp.Connect(destinationIP, port);
                        if (!groupMessage)
                        {
                            RadioInfo radio;
                            // radioID stays 0 when the combo text has no map entry, and then
                            // nothing is sent.
                            if (map.TryGetValue(comboRadios.ActiveText, out radio))
                            {
                                radioID = radio.ID;
                            }
                            // Send message
                            if (radioID != 0)
                            {
                                tmp.Send(radioID, entryMessage.Text, null, null);
                            }
                        }
                        else
                        {
                            // Get group number
                            radioID = Convert.ToInt32(entryGroupID.Text);
                            tmp.Send(radioID, this.entryMessage.Text);
                        }
                        // Disconnect 
                        tmp.Disconnect();

                        // These dialogs have no parent, so they are not tied to this window.
                        Message.ShowMessage(MessageType.Info, "Send message", ButtonsType.Ok, "Message was sent");
                    }
                    catch (Exception)
                    {
                        // Disconnect also runs here, so the connection is released when Connect or
                        // Send throws.
                        tmp.Disconnect();
                        Message.ShowMessage(MessageType.Error, "Send message", ButtonsType.Ok,
                            "Could not connect to a radio. Make sure there are radios connected to the computer.");
                    }
                }
                else
                {
                    Message.ShowMessage(MessageType.Info, "Send message", ButtonsType.Ok, "Port number must be between " + 0 +
                                        " and " + 65535 + ".");
                }
            }
        }

        /// <summary>
        /// Event to close the window
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">EventArgs</param>
        protected virtual void OnButton2Clicked(object sender, System.EventArgs e)
        {
            Destroy();
        }

        /// <summary>
        /// Enable or disable button send when the combo box change its value
        /// </summary>
        /// <param name="sender">Object wich generate the event</param>
        /// <param name="e">EventArgs</param>
        protected virtual void OnComboRadiosChanged(object sender, System.EventArgs e)
        {
            EnableSendButton();
        }

        /// <summary>
        /// Enables or disables button send
        /// </summary>
        private void EnableSendButton()
        {
            // If group message, try get the group ID from entry box. Otherwise, try
            // get the value from the combo box
            if ((groupMessage ? !string.IsNullOrEmpty(entryGroupID.Text) : comboRadios.Active != -1) &&
                !string.IsNullOrEmpty(entryMessage.Text) && !string.IsNullOrEmpty(entryPort.Text))
            {
                button1.Sensitive = true;
            }
            else
            {
                button1.Sensitive = false;
            }
        }

        /// <summary>
        /// Event to convert the text, in the entry box, to number (up to group number)
        /// </summary>
        /// <param name="sender">Object wich generate the event</param>
        /// <param name="e">EventArgs</param>
        protected virtual void OnEntryGroupIDChanged(object sender, System.EventArgs e)
        {
            // Try get only numbers
            entryGroupID.Text = Util.IntOnly(entryGroupID.Text);

            int group = 0;
            // Check for lowest group number
            if(int.TryParse(entryGroupID.Text, out group)) 
            {
                // Only an all-zero text gets here. Dropping the first character turns "0" into an
                // empty field, so the ID never starts with zero.
                if(group <= 0)
                {
                    entryGroupID.Text = entryGroupID.Text.Remove(0, 1);
                }
                else if (group > Resources.MAX_GROUP_ID)
                {
                    // Dropping the last character undoes the digit just typed at the end when it
                    // pushes the value past the limit.
                    entryGroupID.Text = entryGroupID.Text.Remove(entryGroupID.Text.Length - 1, 1);
                }
            }
            EnableSendButton();
        }

        /// <summary>
        /// Event to convert the port, in the entry box, to number (up to port number)
        /// </summary>
        /// <param name="sender">Object wich generate the event</param>
        /// <param name="e">EventArgs</param>
        protected virtual void OnEntryPortChanged(object sender, System.EventArgs e)
        {
            // Try get only numbers
            entryPort.Text = Util.IntOnly(entryPort.Text);

            int port = 0;
            // Check for lowest port number
            if(int.TryParse(entryPort.Text, out port)) 
            {
                if(port <= 0)
                {
                    entryPort.Text = entryPort.Text.Remove(0, 1);
                }
                else if (port > 65535)
                {
                    // For example, typing 6 after "6553" gives 65536, and the field goes back to
                    // "6553".
                    entryPort.Text = entryPort.Text.Remove(entryPort.Text.Length - 1, 1);
                }
            }
            EnableSendButton();
        }

        /// <summary>
        /// Mouse enter event to the check in advance label
        /// </summary>
        /// <param name="o"></param>
        /// <param name="args"></param>
        protected virtual void OnEventbox2EnterNotifyEvent(object o, Gtk.EnterNotifyEventArgs args)
        {
            // Set the mouse cursor to a hand.
            this.GdkWindow.Cursor = new Gdk.Cursor(Gdk.CursorType.Hand1);
        }

        /// <summary>
        /// Mouse leave event to the check in advance label
        /// </summary>
        /// <param name="o"></param>
        /// <param name="args"></param>
        protected virtual void OnEventbox2LeaveNotifyEvent(object o, Gtk.LeaveNotifyEventArgs args)
        {
            // Set the mouse cursor to an arrow.
            this.GdkWindow.Cursor = new Gdk.Cursor(Gdk.CursorType.Arrow);
        }

        /// <summary>
        /// Button Press event to the check in advance label
        /// </summary>
        /// <param name="o"></param>
        /// <param name="args"></param>
        protected virtual void OnEventbox2ButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
        {
            // Shows the single or group checklist, as chosen in BuildScreen.
            ShowInformation();
        }

        /// <summary>
        /// Method that shows what's wrong dialog
        /// </summary>
        private void SingleMessage()
        {
            // The dialog is queued on the main loop, so it opens after the button-press handler
            // has returned.
            Application.Invoke(delegate
                {
                    string message = "1. Make sure the source radio is connected to the computer."
                            + "\n2. Make sure the both source and destination radios are turned on."
                            + "\n3. Perform a voice call in order to make sure that the destination radio is reachable."
                            + "\n4. If the message do not arrive, make sure that the port is properly setup.";
                    WhatIsWrongDlg wrongDlg = new WhatIsWrongDlg(message);
                    wrongDlg.Title = "Check in advance";
                    wrongDlg.Run();
                    wrongDlg.Destroy();
                });
        }

        /// <summary>
        /// Method that shows what's wrong dialog
        /// </summary>
        private void GroupMessage()
        {
            // Same as SingleMessage, but step 3 asks for a group call.
            Application.Invoke(delegate
            {
                string message = "1. Make sure the source radio is connected to the computer."
                            + "\n2. Make sure the both source and destination radios are turned on."
                            + "\n3. Perform a voice group call in order to make sure that the group settings are correct."
                            + "\n4. If the message do not arrive, make sure that the port is properly setup.";
                WhatIsWrongDlg wrongDlg = new WhatIsWrongDlg(message);
                wrongDlg.Title = "Check in advance";
                wrongDlg.Run();
                wrongDlg.Destroy();
            });
        }

        /// <summary>
        /// Check to enable send button if the entry box is changed
        /// </summary>
        /// <param name="sender">Object wich generate the event</param>
        /// <param name="e">EventArgs</param>
        protected virtual void OnEntryMessageChanged(object sender, System.EventArgs e)
        {
            EnableSendButton();
        }

        // Delegate to show the check in advance information
        private delegate void ErrorDelegate();
    }
}
