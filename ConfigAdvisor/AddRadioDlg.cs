using System;
using Gtk;
using Garlevik;

namespace ConfigAdvisor
{
    /// <summary>
    /// Asks for a radio's CAI Radio ID, CAI Network ID, CAI Group Network ID and name:
    /// a new remote radio, or the values of a radio being edited.
    /// </summary>
    public class AddRadioDlg : Gtk.Dialog
    {
        private Gtk.Table table1;
        private Gtk.Entry entryRadioID;
        private Gtk.Entry entryNetID;
        private Gtk.Entry entryGrpNetID;
        private Gtk.Entry entryRadioName;
        private Gtk.Button buttonCancel;
        private Gtk.Button buttonOk;

        /// <summary>
        /// A new remote radio: every value can be entered; its name starts with a default.
        /// </summary>
        public AddRadioDlg(int numManualRadios)
            : this(true, String.Empty, String.Empty, String.Empty, "Radio " + numManualRadios)
        {
            // Set after the chained constructor has run, so it replaces the "Radio Info" title
            // from Build.
            this.Title = Mono.Unix.Catalog.GetString("Add Radio");
        }

        /// <summary>
        /// A radio being edited: all its values (remote radio), or only its network IDs (local radio).
        /// </summary>
        public AddRadioDlg(bool editAll, string id, string netID, string grpNetID, string name)
        {
            // Build creates the entries and buttons, so it must run before any of them is touched.
            Build();
            // Each assignment raises Changed, which reruns OnEntryChanged while later fields still
            // hold Build's empty text. buttonOk already exists at this point.
            entryRadioID.Text = id;
            entryNetID.Text = netID;
            entryGrpNetID.Text = grpNetID;
            entryRadioName.Text = name;
            entryRadioID.Sensitive = editAll;
            entryRadioName.Sensitive = editAll;
            // Run once more after Sensitive is set, so the starting values are filtered and OK
            // matches them. With the empty IDs of a new radio, OK starts disabled.
            OnEntryChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The values entered.
        /// </summary>
        public void GetRadioInfo(out string id, out string netID, out string grpNetID, out string name)
        {
            id = entryRadioID.Text;
            netID = entryNetID.Text;
            grpNetID = entryGrpNetID.Text;
            name = entryRadioName.Text;
        }

        /// <summary>
        /// Filters only numbers in their ranges; OK only while every value is valid.
        /// </summary>
        protected virtual void OnEntryChanged(object sender, EventArgs e)
        {
            // Digits are stripped before the range check, so the range check only sees digits.
            // Assigning Text here raises Changed and reruns this handler. The filters must
            // therefore return their input unchanged when given their own output.
            entryRadioID.Text = Util.IntOnly(entryRadioID.Text);
            entryRadioID.Text = Util.ValidID(entryRadioID.Text);
            entryNetID.Text = Util.IntOnly(entryNetID.Text);
            entryNetID.Text = Util.ValidNetID(entryNetID.Text);
            entryGrpNetID.Text = Util.IntOnly(entryGrpNetID.Text);
            // While typing, the group ID only needs to pass the partial check. The full check is
            // part of the OK condition, so an incomplete value can stay in the field but keeps OK
            // disabled.
            entryGrpNetID.Text = Util.ValidPartialGrpNetID(entryGrpNetID.Text);
            // The name has no filter; it only has to be non-empty.
            buttonOk.Sensitive = !String.IsNullOrEmpty(entryRadioID.Text) && !String.IsNullOrEmpty(entryNetID.Text) && !String.IsNullOrEmpty(entryGrpNetID.Text) && !String.IsNullOrEmpty(entryRadioName.Text) && Util.ValidGrpNetID(entryGrpNetID.Text).Equals(entryGrpNetID.Text);
        }

        /// <summary>
        /// Builds the layout of the dialog.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            Name = "ConfigAdvisor.AddRadioDlg";
            Title = Mono.Unix.Catalog.GetString("Radio Info");
            Icon = Gdk.Pixbuf.LoadFromResource("ConfigAdvisor.img.radio.ico");
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            Modal = true;
            Resizable = false;
            // Internal child AddRadioDlg.VBox
            Gtk.VBox vbox = this.VBox;
            vbox.Name = "dialog1_VBox";
            vbox.BorderWidth = 2;
            // Four rows, one per value (0 to 3). Column 0 holds the label and column 1 the entry.
            table1 = new Gtk.Table(4, 2, false);
            table1.Name = "table1";
            table1.RowSpacing = 6;
            table1.ColumnSpacing = 10;
            table1.BorderWidth = 10;
            entryRadioID = AddEntry("entryRadioID", "CAI Radio ID:", 0);
            entryNetID = AddEntry("entryNetID", "CAI Network ID:", 1);
            entryGrpNetID = AddEntry("entryGrpNetID", "CAI Group Network ID:", 2);
            entryRadioName = AddEntry("entryRadioName", "Name:", 3);
            vbox.Add(table1);
            // Internal child AddRadioDlg.ActionArea
            Gtk.HButtonBox actionArea = this.ActionArea;
            actionArea.Name = "dialog1_ActionArea";
            actionArea.Spacing = 10;
            actionArea.BorderWidth = 5;
            actionArea.LayoutStyle = Gtk.ButtonBoxStyle.End;
            buttonCancel = AddButton("buttonCancel", "gtk-cancel", Gtk.ResponseType.Cancel);
            buttonOk = AddButton("buttonOk", "gtk-ok", Gtk.ResponseType.Ok);
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            this.Show();
        }

        /// <summary>
        /// Creates a labelled entry in the given row of the table.
        /// </summary>
        private Gtk.Entry AddEntry(string name, string text, uint row)
        {
            Gtk.Label label = new Gtk.Label(Mono.Unix.Catalog.GetString(text));
            label.Xalign = 0F;
            // The label takes Fill only, while the entry below takes the default Expand and Fill,
            // so column 1 gets the extra width.
            table1.Attach(label, 0, 1, row, row + 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
            Gtk.Entry entry = new Gtk.Entry();
            entry.Name = name;
            entry.CanFocus = true;
            // The handler is attached before the constructor sets the text, so initial values are
            // filtered too.
            entry.Changed += new EventHandler(OnEntryChanged);
            table1.Attach(entry, 1, 2, row, row + 1);
            return entry;
        }

        /// <summary>
        /// Creates a stock button in the action area.
        /// </summary>
        private Gtk.Button AddButton(string name, string stockId, Gtk.ResponseType response)
        {
            Gtk.Button button = new Gtk.Button();
            button.CanDefault = true;
            button.CanFocus = true;
            button.Name = name;
            button.UseStock = true;
            button.UseUnderline = true;
            button.Label = stockId;
            // Clicking the button ends Run with this response.
            this.AddActionWidget(button, response);
            return button;
        }
    }
}
