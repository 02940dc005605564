/*
 * Shows a fixed-size modal dialog with a read-only, word-wrapped text view and one OK button,
 * which MessageWindow uses to list troubleshooting steps. The constructor builds the widgets first
 * and then queues the text assignment on the GTK main loop. Callers show the dialog with Run and
 * then Destroy it.
 */
using System;
using Gtk;

namespace ConfigAdvisor
{    
    public class WhatIsWrongDlg : Gtk.Dialog
    {
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TextView textviewMsg;
        private Gtk.Button buttonCancel;

        public WhatIsWrongDlg(string msg)
        {
            EventHandler handler = delegate
            {
                textviewMsg.Buffer.Text = msg;
            };
            Build();

            // Application.Invoke queues the handler instead of running it now, so the message is
            // filled in once the main loop runs, for example during the caller's Run; by then
            // Build has created textviewMsg.
            Application.Invoke(handler);
        }

        /// <summary>
        /// Auto build the dialog
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            // Dialog configuration
            WidthRequest = 325;
            HeightRequest = 150;
            Name = "ConfigAdvisor.WhatIsWrongDlg";
            // Set the title of the dialog
            Title = Mono.Unix.Catalog.GetString("What's wrong?");
            Icon = Gdk.Pixbuf.LoadFromResource("ConfigAdvisor.img.radio.ico");
            // Set the position of the dialog
            WindowPosition = Gtk.WindowPosition.Mouse;
            // Set the dialog as modal
            Modal = true;
            // Set as not resizable
            Resizable = false;
            // Dialog can not grow
            AllowGrow = false;
            // Internal child WhatIsWrongDlg.VBox
            Gtk.VBox vbox = this.VBox;
            vbox.Name = "dialog1_VBox";
            vbox.BorderWidth = 2;
            // Container child dialog1_VBox.Gtk.Box+BoxChild
            GtkScrolledWindow = new Gtk.ScrolledWindow();
            GtkScrolledWindow.Name = "GtkScrolledWindow";
            GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
            // Container child GtkScrolledWindow.Gtk.Container+ContainerChild
            textviewMsg = new Gtk.TextView();
            textviewMsg.CanFocus = true;
            textviewMsg.Name = "textviewMsg";
            // Not editable and with no cursor, so the view only displays the message.
            textviewMsg.Editable = false;
            textviewMsg.CursorVisible = false;
            textviewMsg.Justification = Gtk.Justification.Fill;
            // Word wrapping keeps long steps within the dialog's width, so no sideways scrolling
            // is needed.
            textviewMsg.WrapMode = Gtk.WrapMode.Word;
            textviewMsg.LeftMargin = 5;
            textviewMsg.RightMargin = 5;
            GtkScrolledWindow.Add(textviewMsg);
            vbox.Add(GtkScrolledWindow);
            Gtk.Box.BoxChild w15 = ((Gtk.Box.BoxChild)(vbox[GtkScrolledWindow]));
            w15.Position = 0;
            // Internal child WhatIsWrongDlg.ActionArea
            Gtk.HButtonBox w17 = this.ActionArea;
            w17.HeightRequest = 27;
            w17.Name = "dialog1_ActionArea";
            w17.Spacing = 10;
            w17.BorderWidth = 5;
            w17.LayoutStyle = Gtk.ButtonBoxStyle.Spread;
            // Container child dialog1_ActionArea.Gtk.ButtonBox+ButtonBoxChild
            buttonCancel = new Gtk.Button();
            buttonCancel.CanDefault = true;
            buttonCancel.CanFocus = true;
            buttonCancel.Name = "buttonCancel";
            buttonCancel.UseStock = true;
            buttonCancel.UseUnderline = true;
            buttonCancel.Label = "gtk-ok";
            // AddActionWidget ties this button to ResponseType.Ok, so clicking it makes Run return
            // that response; UseStock turns the gtk-ok label into the stock OK button.
            this.AddActionWidget(buttonCancel, Gtk.ResponseType.Ok);
            Gtk.ButtonBox.ButtonBoxChild w18 = ((Gtk.ButtonBox.ButtonBoxChild)(w17[buttonCancel]));
            w18.Expand = false;
            w18.Fill = false;

            // Newly created GTK widgets start hidden, so ShowAll is needed to display the whole
            // tree built above.
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            // defaults width and height are the same as of the window
            this.DefaultWidth = 326;
            this.DefaultHeight = 210;
            this.Show();
        }     
    }    
}
