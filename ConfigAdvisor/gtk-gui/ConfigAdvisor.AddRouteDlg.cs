/*
 * Builds the Add Route dialog's widgets, places them at fixed pixel positions and connects their
 * events to the handlers. There are three rows, each with a network-prefix label, an entry for the
 * rest of the address, a mask entry and a label for the second address. The rows are followed by a
 * persistent-route check box and an error row, which starts hidden. Build must run before any
 * handler or FillScreen touches a widget. The placeholder texts set here are replaced by
 * FillScreen once the dialog opens.
 */
namespace ConfigAdvisor
{
    public partial class AddRouteDlg
    {
        /// <summary>
        /// Fixed container that holds every row at absolute pixel coordinates, so moving a widget
        /// means changing its X and Y, not packing options.
        /// </summary>
        private Gtk.Fixed fixed1;
        private Gtk.Label label1;
        /// <summary>
        /// Prefix labels for the three rows; each shows the first octet and dot, which the address
        /// entries complete.
        /// </summary>
        private Gtk.Label labelNetIP1;
        private Gtk.Label labelPerNetIP1;
        private Gtk.Label labelGrpNetIP1;
        private Gtk.Entry entryMask3;
        private Gtk.Entry entryMask2;
        private Gtk.Entry entryMask1;
        /// <summary>
        /// Second-address labels for the three rows, read back into each route's ip2 on Ok.
        /// </summary>
        private Gtk.Label labelNetIP2;
        private Gtk.Label labelPerNetIP2;
        private Gtk.Label labelGrpNetIP2;
        private Gtk.Entry entryIP1;
        private Gtk.Entry entryPerIP1;
        private Gtk.Entry entryGrpIP1;
        /// <summary>
        /// Its Active state decides whether ReadRoutes asks for persistent routes.
        /// </summary>
        private Gtk.CheckButton checkPersistentRoute;
        /// <summary>
        /// Event box around the "What's wrong?" label; a plain label gets no mouse events, so
        /// clicks and pointer enter and leave are caught on this box.
        /// </summary>
        private Gtk.EventBox eventbox3;
        private Gtk.Label label3;
        private Gtk.Image imageError;
        private Gtk.Label label4;
        private Gtk.Button buttonOk;
        private Gtk.Button buttonCancel;

        protected virtual void Build()
        {
            // Stetic setup has to run before any widget is made here.
            Stetic.Gui.Initialize(this);
            // Widget ConfigAdvisor.AddRouteDlg
            this.WidthRequest = 380;
            this.Name = "ConfigAdvisor.AddRouteDlg";
            this.Title = Mono.Unix.Catalog.GetString("Add Route");
            // The icon is loaded from an embedded resource by name, so renaming or removing the
            // resource breaks the dialog at build time.
            this.Icon = Gdk.Pixbuf.LoadFromResource("ConfigAdvisor.img.radio.ico");
            // Keeps the dialog centred and at a fixed size, which suits the absolute layout below.
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Resizable = false;
            this.AllowGrow = false;
            // Internal child ConfigAdvisor.AddRouteDlg.VBox
            Gtk.VBox w1 = this.VBox;
            w1.Name = "dialog1_VBox";
            w1.BorderWidth = 2u;
            // Container child dialog1_VBox.Gtk.Box+BoxChild
            this.fixed1 = new Gtk.Fixed();
            // Gives the fixed area a 380 by 220 pixel size, though the error row is placed below
            // 220.
            this.fixed1.WidthRequest = 380;
            this.fixed1.HeightRequest = 220;
            this.fixed1.Name = "fixed1";
            this.fixed1.HasWindow = false;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.label1 = new Gtk.Label();
            this.label1.WidthRequest = 350;
            this.label1.Name = "label1";
            // Pango markup is turned on below, so the bold part of this text is drawn in bold.
            this.label1.LabelProp = Mono.Unix.Catalog.GetString("Enter the network information and the masks for the routes being added. <b>Please make sure the values are correct and the application is running with Administrator privilegies.</b>");
            this.label1.UseMarkup = true;
            this.label1.Wrap = true;
            this.fixed1.Add(this.label1);
            // Fixed children are positioned through their child properties after Add; the same
            // lookup and X and Y assignment follows each widget below.
            Gtk.Fixed.FixedChild w2 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.label1]));
            w2.X = 20;
            w2.Y = 10;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.labelNetIP1 = new Gtk.Label();
            // The prefix labels are only 20 pixels wide, enough for a short octet and its dot.
            this.labelNetIP1.WidthRequest = 20;
            this.labelNetIP1.Name = "labelNetIP1";
            // "255" is shown only until FillScreen sets the real network number.
            this.labelNetIP1.LabelProp = Mono.Unix.Catalog.GetString("255");
            this.fixed1.Add(this.labelNetIP1);
            Gtk.Fixed.FixedChild w3 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.labelNetIP1]));
            w3.X = 20;
            w3.Y = 80;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.labelPerNetIP1 = new Gtk.Label();
            this.labelPerNetIP1.WidthRequest = 20;
            this.labelPerNetIP1.Name = "labelPerNetIP1";
            this.labelPerNetIP1.LabelProp = Mono.Unix.Catalog.GetString("255");
            this.fixed1.Add(this.labelPerNetIP1);
            Gtk.Fixed.FixedChild w4 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.labelPerNetIP1]));
            w4.X = 20;
            w4.Y = 115;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.labelGrpNetIP1 = new Gtk.Label();
            this.labelGrpNetIP1.WidthRequest = 20;
            this.labelGrpNetIP1.Name = "labelGrpNetIP1";
            this.labelGrpNetIP1.LabelProp = Mono.Unix.Catalog.GetString("255");
            this.fixed1.Add(this.labelGrpNetIP1);
            Gtk.Fixed.FixedChild w5 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.labelGrpNetIP1]));
            w5.X = 20;
            w5.Y = 150;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.entryMask3 = new Gtk.Entry();
            // In every row the entries sit 5 pixels above the labels (Y 75 against 80), and that
            // offset repeats down all three rows.
            this.entryMask3.WidthRequest = 100;
            this.entryMask3.CanFocus = true;
            this.entryMask3.Name = "entryMask3";
            this.entryMask3.IsEditable = true;
            this.entryMask3.InvisibleChar = '●';
            this.fixed1.Add(this.entryMask3);
            Gtk.Fixed.FixedChild w6 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.entryMask3]));
            w6.X = 115;
            w6.Y = 145;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.entryMask2 = new Gtk.Entry();
            this.entryMask2.WidthRequest = 100;
            this.entryMask2.CanFocus = true;
            this.entryMask2.Name = "entryMask2";
            this.entryMask2.IsEditable = true;
            this.entryMask2.InvisibleChar = '●';
            this.fixed1.Add(this.entryMask2);
            Gtk.Fixed.FixedChild w7 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.entryMask2]));
            w7.X = 115;
            w7.Y = 110;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.entryMask1 = new Gtk.Entry();
            this.entryMask1.WidthRequest = 100;
            this.entryMask1.CanFocus = true;
            this.entryMask1.Name = "entryMask1";
            this.entryMask1.IsEditable = true;
            this.entryMask1.InvisibleChar = '●';
            this.fixed1.Add(this.entryMask1);
            Gtk.Fixed.FixedChild w8 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.entryMask1]));
            w8.X = 115;
            w8.Y = 75;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.labelNetIP2 = new Gtk.Label();
            this.labelNetIP2.WidthRequest = 80;
            this.labelNetIP2.Name = "labelNetIP2";
            // Replaced by FillScreen with a stored second address or the radio's local address.
            this.labelNetIP2.LabelProp = Mono.Unix.Catalog.GetString("255.255.255.255");
            this.fixed1.Add(this.labelNetIP2);
            Gtk.Fixed.FixedChild w9 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.labelNetIP2]));
            w9.X = 220;
            w9.Y = 80;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.labelPerNetIP2 = new Gtk.Label();
            this.labelPerNetIP2.WidthRequest = 80;
            this.labelPerNetIP2.Name = "labelPerNetIP2";
            this.labelPerNetIP2.LabelProp = Mono.Unix.Catalog.GetString("255.255.255.255");
            this.fixed1.Add(this.labelPerNetIP2);
            Gtk.Fixed.FixedChild w10 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.labelPerNetIP2]));
            w10.X = 220;
            w10.Y = 115;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.labelGrpNetIP2 = new Gtk.Label();
            this.labelGrpNetIP2.WidthRequest = 80;
            this.labelGrpNetIP2.Name = "labelGrpNetIP2";
            this.labelGrpNetIP2.LabelProp = Mono.Unix.Catalog.GetString("255.255.255.255");
            this.fixed1.Add(this.labelGrpNetIP2);
            Gtk.Fixed.FixedChild w11 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.labelGrpNetIP2]));
            w11.X = 220;
            w11.Y = 150;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.entryIP1 = new Gtk.Entry();
            this.entryIP1.WidthRequest = 67;
            this.entryIP1.CanFocus = true;
            this.entryIP1.Name = "entryIP1";
            this.entryIP1.IsEditable = true;
            this.entryIP1.InvisibleChar = '●';
            this.fixed1.Add(this.entryIP1);
            Gtk.Fixed.FixedChild w12 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.entryIP1]));
            w12.X = 42;
            w12.Y = 75;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.entryPerIP1 = new Gtk.Entry();
            this.entryPerIP1.WidthRequest = 67;
            this.entryPerIP1.CanFocus = true;
            this.entryPerIP1.Name = "entryPerIP1";
            this.entryPerIP1.IsEditable = true;
            this.entryPerIP1.InvisibleChar = '●';
            this.fixed1.Add(this.entryPerIP1);
            Gtk.Fixed.FixedChild w13 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.entryPerIP1]));
            w13.X = 42;
            w13.Y = 110;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.entryGrpIP1 = new Gtk.Entry();
            this.entryGrpIP1.WidthRequest = 67;
            this.entryGrpIP1.CanFocus = true;
            this.entryGrpIP1.Name = "entryGrpIP1";
            this.entryGrpIP1.IsEditable = true;
            this.entryGrpIP1.InvisibleChar = '●';
            this.fixed1.Add(this.entryGrpIP1);
            Gtk.Fixed.FixedChild w14 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.entryGrpIP1]));
            w14.X = 42;
            w14.Y = 145;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.checkPersistentRoute = new Gtk.CheckButton();
            this.checkPersistentRoute.CanFocus = true;
            this.checkPersistentRoute.Name = "checkPersistentRoute";
            this.checkPersistentRoute.Label = Mono.Unix.Catalog.GetString("Persistent route");
            this.checkPersistentRoute.DrawIndicator = true;
            this.checkPersistentRoute.UseUnderline = true;
            this.fixed1.Add(this.checkPersistentRoute);
            Gtk.Fixed.FixedChild w15 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.checkPersistentRoute]));
            w15.X = 20;
            w15.Y = 190;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.eventbox3 = new Gtk.EventBox();
            this.eventbox3.Name = "eventbox3";
            // Container child eventbox3.Gtk.Container+ContainerChild
            this.label3 = new Gtk.Label();
            this.label3.Name = "label3";
            // Markup makes the text look like a blue underlined link; the behaviour comes from the
            // event box handlers.
            this.label3.LabelProp = Mono.Unix.Catalog.GetString("<u><b><span foreground='blue'>What's wrong?</span></b></u>");
            this.label3.UseMarkup = true;
            this.eventbox3.Add(this.label3);
            this.fixed1.Add(this.eventbox3);
            Gtk.Fixed.FixedChild w17 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.eventbox3]));
            w17.X = 37;
            w17.Y = 240;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.imageError = new Gtk.Image();
            this.imageError.Name = "imageError";
            this.imageError.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-dialog-error", Gtk.IconSize.Menu);
            this.fixed1.Add(this.imageError);
            Gtk.Fixed.FixedChild w18 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.imageError]));
            w18.X = 20;
            w18.Y = 233;
            // Container child fixed1.Gtk.Fixed+FixedChild
            this.label4 = new Gtk.Label();
            this.label4.Name = "label4";
            this.label4.LabelProp = Mono.Unix.Catalog.GetString("<span foreground='red'>[Error adding route.]</span>");
            this.label4.UseMarkup = true;
            this.fixed1.Add(this.label4);
            Gtk.Fixed.FixedChild w19 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.label4]));
            w19.X = 37;
            w19.Y = 225;
            // The fixed area is packed first into the dialog's box without expanding, keeping its
            // requested size.
            w1.Add(this.fixed1);
            Gtk.Box.BoxChild w20 = ((Gtk.Box.BoxChild)(w1[this.fixed1]));
            w20.Position = 0;
            w20.Expand = false;
            w20.Fill = false;
            // Internal child ConfigAdvisor.AddRouteDlg.ActionArea
            Gtk.HButtonBox w21 = this.ActionArea;
            w21.Name = "dialog1_ActionArea";
            w21.Spacing = 10;
            w21.BorderWidth = 5u;
            w21.LayoutStyle = Gtk.ButtonBoxStyle.End;
            // Container child dialog1_ActionArea.Gtk.ButtonBox+ButtonBoxChild
            this.buttonOk = new Gtk.Button();
            this.buttonOk.CanDefault = true;
            this.buttonOk.CanFocus = true;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseStock = true;
            this.buttonOk.UseUnderline = true;
            this.buttonOk.Label = "gtk-ok";
            w21.Add(this.buttonOk);
            Gtk.ButtonBox.ButtonBoxChild w22 = ((Gtk.ButtonBox.ButtonBoxChild)(w21[this.buttonOk]));
            w22.Expand = false;
            w22.Fill = false;
            // Container child dialog1_ActionArea.Gtk.ButtonBox+ButtonBoxChild
            this.buttonCancel = new Gtk.Button();
            this.buttonCancel.CanDefault = true;
            this.buttonCancel.CanFocus = true;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseStock = true;
            this.buttonCancel.UseUnderline = true;
            this.buttonCancel.Label = "gtk-cancel";
            // AddActionWidget puts the button into the action area, which is why it can be looked
            // up in w21 on the next line.
            this.AddActionWidget(this.buttonCancel, Gtk.ResponseType.Cancel);
            Gtk.ButtonBox.ButtonBoxChild w23 = ((Gtk.ButtonBox.ButtonBoxChild)(w21[this.buttonCancel]));
            w23.Position = 1;
            w23.Expand = false;
            w23.Fill = false;
            // ShowAll must come before the Hide calls below; in the other order it would show the
            // error row at startup.
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            this.DefaultWidth = 400;
            this.DefaultHeight = 300;
            // The error widgets start hidden and appear only after a failed AddRoute.
            this.eventbox3.Hide();
            this.imageError.Hide();
            this.label4.Hide();
            this.Show();
            // The three mask entries share one Changed handler and one focus-out handler.
            this.entryMask3.Changed += new System.EventHandler(this.OnEntryMask1Changed);
            this.entryMask3.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnEntryMask1FocusOutEvent);
            this.entryMask2.Changed += new System.EventHandler(this.OnEntryMask1Changed);
            this.entryMask2.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnEntryMask1FocusOutEvent);
            this.entryMask1.Changed += new System.EventHandler(this.OnEntryMask1Changed);
            this.entryMask1.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnEntryMask1FocusOutEvent);
            // The address entries share the Changed handler but each has its own focus-out
            // handler, since each builds its full address from its own prefix label.
            this.entryIP1.Changed += new System.EventHandler(this.OnEntryIP1Changed);
            this.entryIP1.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnEntryIP1FocusOutEvent);
            this.entryPerIP1.Changed += new System.EventHandler(this.OnEntryIP1Changed);
            this.entryPerIP1.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnEntryPerIP1FocusOutEvent);
            this.entryGrpIP1.Changed += new System.EventHandler(this.OnEntryIP1Changed);
            this.entryGrpIP1.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnEntryGrpIP1FocusOutEvent);
            // Enter and leave change the cursor over the link; a button press opens the help text.
            this.eventbox3.EnterNotifyEvent += new Gtk.EnterNotifyEventHandler(this.OnEventbox3EnterNotifyEvent);
            this.eventbox3.LeaveNotifyEvent += new Gtk.LeaveNotifyEventHandler(this.OnEventbox3LeaveNotifyEvent);
            this.eventbox3.ButtonPressEvent += new Gtk.ButtonPressEventHandler(this.OnEventbox3ButtonPressEvent);
            // Only Ok needs a Clicked handler, because its result depends on whether adding the
            // routes succeeds.
            this.buttonOk.Clicked += new System.EventHandler(this.OnButtonOkClicked);
        }
    }
}
