/*
 * Runs a step-by-step ping test down a chain of network hops on a background thread and shows each
 * hop's result in a modal GTK dialog. The constructor builds the widgets, stores the addresses,
 * resets the status widgets, arranges the diagram for the PingType and starts the worker running
 * PingIPs. Each hop is an ObjectRequest that ties one address to an icon, a label, an ok/error
 * image pair and a progress bar. Its Ping blocks the worker while an idle callback on the GTK main
 * loop pulses the bar. The first failing hop ends the chain and stores the help handler that the
 * "What's wrong?" link opens; Retry and Close abort the worker.
 */
namespace ConfigAdvisor {
	using System;
	using System.Net.NetworkInformation;
	using System.Threading;
	using Gdk;
	using Gtk;
	using Mono.Unix;

	public class PingDlg : Dialog {
		/// <summary>
		/// Timeout in milliseconds passed to Ping.Send, so a single hop waits at most about five
		/// seconds for a reply.
		/// </summary>
		private const int TIMEOUT = 5000;
		/// <summary>
		/// Height request applied in AdjustScreen when only the top row of the diagram is used
		/// (PingType.LOCAL_ROUTE).
		/// </summary>
		private const int WIN_MIN_SIZE = 165;

		private Gtk.Fixed fixed1;
		private Gtk.Image imageSender;
		private Gtk.Image imageArrow;
		private Gtk.ProgressBar progressbarSender;
		private Gtk.ProgressBar progressbarRadio1;
		private Gtk.Image imageOkReceiver;
		private Gtk.Label labelIPSender;
		private Gtk.Image imageOkSender;
		private Gtk.Label labelIPRadio1;
		private Gtk.Image imageOkRadio1;
		private Gtk.Label labelIPCAIRadio1;
		private Gtk.Image imageErrorSender;
		private Gtk.Image imageErrorRadio1;
		private Gtk.Image imageOkCAIRadio1;
		private Gtk.Image imageErrorCAIRadio1;
		private Gtk.Image imageErrorReceiver;
		private Gtk.Image imageRadio1;
		private Gtk.Image imageError;
		private Gtk.Label labelError;
		private Gtk.EventBox eventboxPingSender;
		private Gtk.Label label4;
		private Gtk.ProgressBar progressbarRadio2;
		private Gtk.Label labelIPRadio2;
		private Gtk.Image imageOkRadio2;
		private Gtk.Image imageErrorRadio2;
		private Gtk.Image imageRadio2;
		private Gtk.Image imageArrow2;
		private Gtk.Image imageCAI;
		private Gtk.Image imageReceiver;
		private Gtk.ProgressBar progressbarReceiver;
		private Gtk.Label labelIPReceiver;
		private Gtk.Image imageArrow3;
		private Gtk.Button buttonRetry;
		private Gtk.Button buttonCancel;

		/// <summary>
		/// Chooses both the hops PingIPs tries and the widgets AdjustScreen shows and moves.
		/// </summary>
		private PingType pingType;
		/// <summary>
		/// Addresses copied from the constructor arguments; PingIPs reads them from the worker
		/// thread after the constructor has set them.
		/// </summary>
		private string ipNetSender;
		private string ipCAISender;
		private string ipNetRadio1;
		private string ipCAIRadio1;
		private string ipCAIRadio2;
		private string ipCAIReceiver;
		/// <summary>
		/// Worker thread running PingIPs; StartThreadPing replaces it with a new thread, and Close
		/// and Retry abort it.
		/// </summary>
		private Thread pingThread;

		/// <summary>
		/// Places every widget at absolute coordinates in a Fixed container, shows the content,
		/// hides the status icons and the error area, shows the dialog and then connects the event
		/// handlers.
		/// </summary>
		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			// Widget ConfigAdvisor.PingDlg
			this.WidthRequest = 330;
			this.Name = "ConfigAdvisor.PingDlg";
			this.Title = Catalog.GetString ("Ping");
			this.Icon = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.radio.ico");
			this.WindowPosition = global::Gtk.WindowPosition.CenterAlways;
			this.Modal = true;
			this.Resizable = false;
			this.AllowGrow = false;
			// Internal child ConfigAdvisor.PingDlg.VBox
			global::Gtk.VBox w1 = this.VBox;
			w1.Name = "dialog1_VBox";
			w1.BorderWidth = ((uint)(2));
			// Container child dialog1_VBox.Gtk.Container+ContainerChild
			this.fixed1 = new global::Gtk.Fixed ();
			this.fixed1.WidthRequest = 600;
			this.fixed1.HeightRequest = 313;
			this.fixed1.Name = "fixed1";
			this.fixed1.HasWindow = false;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageSender = new global::Gtk.Image ();
			this.imageSender.WidthRequest = 48;
			this.imageSender.HeightRequest = 48;
			this.imageSender.Sensitive = false;
			this.imageSender.Name = "imageSender";
			this.imageSender.Pixbuf = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.computer1.png");
			this.fixed1.Add (this.imageSender);
			global::Gtk.Fixed.FixedChild w2 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageSender]));
			w2.X = 56;
			w2.Y = 25;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageArrow = new global::Gtk.Image ();
			this.imageArrow.Name = "imageArrow";
			this.imageArrow.Pixbuf = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.fio1.png");
			this.fixed1.Add (this.imageArrow);
			global::Gtk.Fixed.FixedChild w3 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageArrow]));
			w3.X = 130;
			w3.Y = 40;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.progressbarSender = new global::Gtk.ProgressBar ();
			this.progressbarSender.WidthRequest = 80;
			this.progressbarSender.HeightRequest = 10;
			this.progressbarSender.Name = "progressbarSender";
			this.fixed1.Add (this.progressbarSender);
			global::Gtk.Fixed.FixedChild w4 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.progressbarSender]));
			w4.X = 40;
			w4.Y = 80;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.progressbarRadio1 = new global::Gtk.ProgressBar ();
			this.progressbarRadio1.WidthRequest = 80;
			this.progressbarRadio1.HeightRequest = 10;
			this.progressbarRadio1.Name = "progressbarRadio1";
			this.fixed1.Add (this.progressbarRadio1);
			global::Gtk.Fixed.FixedChild w5 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.progressbarRadio1]));
			w5.X = 177;
			w5.Y = 80;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageOkReceiver = new global::Gtk.Image ();
			this.imageOkReceiver.Name = "imageOkReceiver";
			this.imageOkReceiver.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-yes", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageOkReceiver);
			global::Gtk.Fixed.FixedChild w6 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageOkReceiver]));
			w6.X = 259;
			w6.Y = 285;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.labelIPSender = new global::Gtk.Label ();
			this.labelIPSender.WidthRequest = 80;
			this.labelIPSender.Sensitive = false;
			this.labelIPSender.Name = "labelIPSender";
			this.labelIPSender.LabelProp = Catalog.GetString ("255.255.255.255");
			this.fixed1.Add (this.labelIPSender);
			global::Gtk.Fixed.FixedChild w7 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.labelIPSender]));
			w7.X = 40;
			w7.Y = 4;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageOkSender = new global::Gtk.Image ();
			this.imageOkSender.Name = "imageOkSender";
			this.imageOkSender.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-yes", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageOkSender);
			global::Gtk.Fixed.FixedChild w8 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageOkSender]));
			w8.X = 122;
			w8.Y = 5;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.labelIPRadio1 = new global::Gtk.Label ();
			this.labelIPRadio1.WidthRequest = 80;
			this.labelIPRadio1.Sensitive = false;
			this.labelIPRadio1.Name = "labelIPRadio1";
			this.labelIPRadio1.LabelProp = Catalog.GetString ("255.255.255.255");
			this.fixed1.Add (this.labelIPRadio1);
			global::Gtk.Fixed.FixedChild w9 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.labelIPRadio1]));
			w9.X = 177;
			w9.Y = 4;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageOkRadio1 = new global::Gtk.Image ();
			this.imageOkRadio1.Name = "imageOkRadio1";
			this.imageOkRadio1.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-yes", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageOkRadio1);
			global::Gtk.Fixed.FixedChild w10 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageOkRadio1]));
			w10.X = 259;
			w10.Y = 5;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.labelIPCAIRadio1 = new global::Gtk.Label ();
			this.labelIPCAIRadio1.WidthRequest = 80;
			this.labelIPCAIRadio1.Sensitive = false;
			this.labelIPCAIRadio1.Name = "labelIPCAIRadio1";
			this.labelIPCAIRadio1.LabelProp = Catalog.GetString ("255.255.255.255");
			this.fixed1.Add (this.labelIPCAIRadio1);
			global::Gtk.Fixed.FixedChild w11 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.labelIPCAIRadio1]));
			w11.X = 177;
			w11.Y = 98;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageErrorSender = new global::Gtk.Image ();
			this.imageErrorSender.Name = "imageErrorSender";
			this.imageErrorSender.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-no", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageErrorSender);
			global::Gtk.Fixed.FixedChild w12 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageErrorSender]));
			// Each ok/error image pair shares its coordinates, here 122,5 like imageOkSender, so
			// the one Ping makes visible sits in the same spot whichever result it is.
			w12.X = 122;
			w12.Y = 5;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageErrorRadio1 = new global::Gtk.Image ();
			this.imageErrorRadio1.Name = "imageErrorRadio1";
			this.imageErrorRadio1.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-no", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageErrorRadio1);
			global::Gtk.Fixed.FixedChild w13 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageErrorRadio1]));
			w13.X = 259;
			w13.Y = 5;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageOkCAIRadio1 = new global::Gtk.Image ();
			this.imageOkCAIRadio1.Name = "imageOkCAIRadio1";
			this.imageOkCAIRadio1.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-yes", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageOkCAIRadio1);
			global::Gtk.Fixed.FixedChild w14 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageOkCAIRadio1]));
			w14.X = 259;
			w14.Y = 99;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageErrorCAIRadio1 = new global::Gtk.Image ();
			this.imageErrorCAIRadio1.Name = "imageErrorCAIRadio1";
			this.imageErrorCAIRadio1.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-no", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageErrorCAIRadio1);
			global::Gtk.Fixed.FixedChild w15 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageErrorCAIRadio1]));
			w15.X = 259;
			w15.Y = 99;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageErrorReceiver = new global::Gtk.Image ();
			this.imageErrorReceiver.Name = "imageErrorReceiver";
			this.imageErrorReceiver.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-no", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageErrorReceiver);
			global::Gtk.Fixed.FixedChild w16 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageErrorReceiver]));
			w16.X = 259;
			w16.Y = 285;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageRadio1 = new global::Gtk.Image ();
			this.imageRadio1.Sensitive = false;
			this.imageRadio1.Name = "imageRadio1";
			this.imageRadio1.Pixbuf = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.portable.png");
			this.fixed1.Add (this.imageRadio1);
			global::Gtk.Fixed.FixedChild w17 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageRadio1]));
			w17.X = 197;
			w17.Y = 24;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageError = new global::Gtk.Image ();
			this.imageError.Name = "imageError";
			this.imageError.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-dialog-error", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageError);
			global::Gtk.Fixed.FixedChild w18 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageError]));
			w18.X = 15;
			// The error icon, error label and link start near the bottom of the diagram;
			// AdjustScreen moves them up when only the top row is used.
			w18.Y = 328;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.labelError = new global::Gtk.Label ();
			this.labelError.Name = "labelError";
			this.labelError.LabelProp = Catalog.GetString ("<span foreground='red'>[Error text]</span>");
			this.labelError.UseMarkup = true;
			this.fixed1.Add (this.labelError);
			global::Gtk.Fixed.FixedChild w19 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.labelError]));
			w19.X = 35;
			w19.Y = 320;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.eventboxPingSender = new global::Gtk.EventBox ();
			this.eventboxPingSender.Name = "eventboxPingSender";
			// Container child eventboxPingSender.Gtk.Container+ContainerChild
			this.label4 = new global::Gtk.Label ();
			this.label4.Name = "label4";
			this.label4.LabelProp = Catalog.GetString ("<u><b><span foreground='blue'>What's wrong?</span></b></u>");
			this.label4.UseMarkup = true;
			this.eventboxPingSender.Add (this.label4);
			this.fixed1.Add (this.eventboxPingSender);
			global::Gtk.Fixed.FixedChild w21 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.eventboxPingSender]));
			w21.X = 35;
			w21.Y = 335;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.progressbarRadio2 = new global::Gtk.ProgressBar ();
			this.progressbarRadio2.WidthRequest = 80;
			this.progressbarRadio2.HeightRequest = 10;
			this.progressbarRadio2.Name = "progressbarRadio2";
			this.fixed1.Add (this.progressbarRadio2);
			global::Gtk.Fixed.FixedChild w22 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.progressbarRadio2]));
			w22.X = 40;
			w22.Y = 268;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.labelIPRadio2 = new global::Gtk.Label ();
			this.labelIPRadio2.WidthRequest = 80;
			this.labelIPRadio2.Sensitive = false;
			this.labelIPRadio2.Name = "labelIPRadio2";
			this.labelIPRadio2.LabelProp = Catalog.GetString ("255.255.255.255");
			this.fixed1.Add (this.labelIPRadio2);
			global::Gtk.Fixed.FixedChild w23 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.labelIPRadio2]));
			w23.X = 40;
			w23.Y = 286;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageOkRadio2 = new global::Gtk.Image ();
			this.imageOkRadio2.Name = "imageOkRadio2";
			this.imageOkRadio2.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-yes", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageOkRadio2);
			global::Gtk.Fixed.FixedChild w24 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageOkRadio2]));
			w24.X = 122;
			w24.Y = 285;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageErrorRadio2 = new global::Gtk.Image ();
			this.imageErrorRadio2.Name = "imageErrorRadio2";
			this.imageErrorRadio2.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-no", Gtk.IconSize.Menu);
			this.fixed1.Add (this.imageErrorRadio2);
			global::Gtk.Fixed.FixedChild w25 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageErrorRadio2]));
			w25.X = 122;
			w25.Y = 285;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageRadio2 = new global::Gtk.Image ();
			this.imageRadio2.Sensitive = false;
			this.imageRadio2.Name = "imageRadio2";
			this.imageRadio2.Pixbuf = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.portable.png");
			this.fixed1.Add (this.imageRadio2);
			global::Gtk.Fixed.FixedChild w26 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageRadio2]));
			w26.X = 60;
			w26.Y = 212;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageArrow2 = new global::Gtk.Image ();
			this.imageArrow2.Name = "imageArrow2";
			this.imageArrow2.Pixbuf = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.fio1.png");
			this.fixed1.Add (this.imageArrow2);
			global::Gtk.Fixed.FixedChild w27 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageArrow2]));
			w27.X = 130;
			w27.Y = 229;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageCAI = new global::Gtk.Image ();
			this.imageCAI.Name = "imageCAI";
			this.imageCAI.Pixbuf = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.net.png");
			this.fixed1.Add (this.imageCAI);
			global::Gtk.Fixed.FixedChild w28 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageCAI]));
			w28.X = 110;
			w28.Y = 133;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageReceiver = new global::Gtk.Image ();
			this.imageReceiver.Sensitive = false;
			this.imageReceiver.Name = "imageReceiver";
			this.imageReceiver.Pixbuf = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.computer2.png");
			this.fixed1.Add (this.imageReceiver);
			global::Gtk.Fixed.FixedChild w29 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageReceiver]));
			w29.X = 195;
			w29.Y = 211;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.progressbarReceiver = new global::Gtk.ProgressBar ();
			this.progressbarReceiver.WidthRequest = 80;
			this.progressbarReceiver.HeightRequest = 10;
			this.progressbarReceiver.Name = "progressbarReceiver";
			this.fixed1.Add (this.progressbarReceiver);
			global::Gtk.Fixed.FixedChild w30 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.progressbarReceiver]));
			w30.X = 177;
			w30.Y = 268;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.labelIPReceiver = new global::Gtk.Label ();
			this.labelIPReceiver.WidthRequest = 80;
			this.labelIPReceiver.Sensitive = false;
			this.labelIPReceiver.Name = "labelIPReceiver";
			this.labelIPReceiver.LabelProp = Catalog.GetString ("255.255.255.255");
			this.fixed1.Add (this.labelIPReceiver);
			global::Gtk.Fixed.FixedChild w31 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.labelIPReceiver]));
			w31.X = 177;
			w31.Y = 286;
			// Container child fixed1.Gtk.Fixed+FixedChild
			this.imageArrow3 = new global::Gtk.Image ();
			this.imageArrow3.Name = "imageArrow3";
			this.imageArrow3.Pixbuf = Gdk.Pixbuf.LoadFromResource ("ConfigAdvisor.img.fio2.png");
			this.fixed1.Add (this.imageArrow3);
			global::Gtk.Fixed.FixedChild w32 = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageArrow3]));
			// This arrow is shown only for PingType.LOCAL_NO_ROUTE, where the receiver hop reuses
			// the sender's widgets.
			w32.X = 70;
			w32.Y = 124;
			w1.Add (this.fixed1);
			global::Gtk.Box.BoxChild w33 = ((global::Gtk.Box.BoxChild)(w1 [this.fixed1]));
			w33.Position = 0;
			w33.Expand = false;
			w33.Fill = false;
			// Internal child ConfigAdvisor.PingDlg.ActionArea
			global::Gtk.HButtonBox w34 = this.ActionArea;
			w34.Name = "dialog1_ActionArea";
			w34.Spacing = 10;
			w34.BorderWidth = ((uint)(5));
			w34.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
			// Container child dialog1_ActionArea.Gtk.ButtonBox+ButtonBoxChild
			this.buttonRetry = new global::Gtk.Button ();
			this.buttonRetry.CanFocus = true;
			this.buttonRetry.Name = "buttonRetry";
			this.buttonRetry.UseUnderline = true;
			this.buttonRetry.Label = Catalog.GetString ("_Try again");
			w34.Add (this.buttonRetry);
			global::Gtk.ButtonBox.ButtonBoxChild w35 = ((global::Gtk.ButtonBox.ButtonBoxChild)(w34 [this.buttonRetry]));
			w35.Expand = false;
			w35.Fill = false;
			// Container child dialog1_ActionArea.Gtk.ButtonBox+ButtonBoxChild
			this.buttonCancel = new global::Gtk.Button ();
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseUnderline = true;
			this.buttonCancel.Label = Catalog.GetString ("_Close");
			// Places Close in the action area with the Cancel response; its ButtonBoxChild can
			// then be looked up from the action area on the next line.
			this.AddActionWidget (this.buttonCancel, Gtk.ResponseType.Cancel);
			global::Gtk.ButtonBox.ButtonBoxChild w36 = ((global::Gtk.ButtonBox.ButtonBoxChild)(w34 [this.buttonCancel]));
			w36.Position = 1;
			w36.Expand = false;
			w36.Fill = false;
			// ShowAll reveals every child, so the Hide calls that follow must come after it or the
			// status icons and error area would start visible.
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			this.DefaultWidth = 330;
			this.DefaultHeight = 393;
			this.imageOkReceiver.Hide ();
			this.imageOkSender.Hide ();
			this.imageOkRadio1.Hide ();
			this.imageErrorSender.Hide ();
			this.imageErrorRadio1.Hide ();
			this.imageOkCAIRadio1.Hide ();
			this.imageErrorCAIRadio1.Hide ();
			this.imageErrorReceiver.Hide ();
			this.imageError.Hide ();
			this.labelError.Hide ();
			this.eventboxPingSender.Hide ();
			this.imageOkRadio2.Hide ();
			this.imageErrorRadio2.Hide ();
			this.imageArrow3.Hide ();
			this.Show ();
			this.eventboxPingSender.EnterNotifyEvent += new Gtk.EnterNotifyEventHandler (this.OnEventboxPingSenderEnterNotifyEvent);
			this.eventboxPingSender.LeaveNotifyEvent += new Gtk.LeaveNotifyEventHandler (this.OnEventboxPingSenderLeaveNotifyEvent);
			this.eventboxPingSender.ButtonPressEvent += new Gtk.ButtonPressEventHandler (this.OnEventboxPingSenderButtonPressEvent);
			this.buttonRetry.Clicked += new System.EventHandler (this.OnButtonRetryClicked);
			this.buttonCancel.Clicked += new System.EventHandler (this.OnButtonCancelClicked);
		}

		/// <summary>
		/// Signature of the help handlers that open a WhatIsWrongDlg for the hop that failed.
		/// </summary>
		private delegate void ErrorDelegate();

		/// <summary>
		/// Null until a hop fails; PingIPs sets it on the GTK thread inside an Invoke. disableAll
		/// does not clear it, but it hides the link that calls it.
		/// </summary>
		private ErrorDelegate ShowError = null;


		/// <summary>
		/// Build must come first so the widget fields exist. The addresses and pingType are stored
		/// before StartThreadPing because the worker reads them. disableAll only posts its reset
		/// through Invoke, while AdjustScreen changes widgets directly on the calling thread. Both
		/// run before the worker starts, so the reset is posted ahead of any update the worker
		/// posts.
		/// </summary>
		public PingDlg (string ipNetSender, string ipNetRadio1, string ipCAIRadio1,
			string ipCAIRadio2, string ipCAISender, string ipCAIReceiver, PingType pingType) : base() {

			Build();

			this.ipNetRadio1 = ipNetRadio1;
			this.ipCAIRadio1 = ipCAIRadio1;
			this.ipCAIRadio2 = ipCAIRadio2;
			this.ipNetSender = ipNetSender;
			this.ipCAISender = ipCAISender;
			this.ipCAIReceiver = ipCAIReceiver;
			this.pingType = pingType;
			
			disableAll();
			AdjustScreen();
			StartThreadPing();
		}

		/// <summary>
		/// Worker-thread body. It pings hops in a fixed order: sender, radio 1, radio 1's CAI
		/// address, and then, unless the type is LOCAL_ROUTE, radio 2 and the receiver. Each hop is
		/// tried only if the one before it returned Success. Every widget change goes through
		/// Gtk.Application.Invoke because this code is not on the GTK thread. For example, with
		/// LOCAL_ROUTE and radio 1 unreachable, only two pings run, and the link opens
		/// Radio1ErrorDelegate under "[Local radio]".
		/// </summary>
		private void PingIPs() {

			Gtk.Application.Invoke(delegate {
				buttonRetry.Sensitive = false;
			});

			// Each ObjectRequest constructor posts its address to its label right away, so every
			// label shows its address even for hops that are never pinged.
			ObjectRequest reqLocal = new ObjectRequest(imageSender, ipNetSender, labelIPSender, imageOkSender, imageErrorSender, progressbarSender);
			ObjectRequest reqRadio1 = new ObjectRequest(imageRadio1, ipNetRadio1, labelIPRadio1, imageOkRadio1, imageErrorRadio1, progressbarRadio1);
			// The CAI hop of radio 1 shares radio 1's icon and progress bar, so that bar is pulsed
			// once for each of the two pings.
			ObjectRequest reqCAIRadio1 = new ObjectRequest(imageRadio1, ipCAIRadio1, labelIPCAIRadio1, imageOkCAIRadio1, imageErrorCAIRadio1, progressbarRadio1);
			ObjectRequest reqRadio2 = new ObjectRequest(imageRadio2, ipCAIRadio2, labelIPRadio2, imageOkRadio2, imageErrorRadio2, progressbarRadio2);

			Gtk.Image imageTemp = null;
			Gtk.ProgressBar pbTemp = null;
			// For LOCAL_NO_ROUTE the receiver hop drives the sender's icon and bar, matching
			// AdjustScreen, which shows imageReceiver and progressbarReceiver only for REMOTE.
			if (pingType == PingType.LOCAL_NO_ROUTE) {
				imageTemp = imageSender;
				pbTemp = progressbarSender;
			} else {
				imageTemp = imageReceiver;
				pbTemp = progressbarReceiver;
			}
			ObjectRequest reqCAIReceiver = new ObjectRequest(imageTemp, ipCAIReceiver, labelIPReceiver, imageOkReceiver, imageErrorReceiver, pbTemp);

			if (reqLocal.Ping() == IPStatus.Success) {
				Gtk.Application.Invoke(delegate {
					eventboxPingSender.Visible = false;
				});
				if (reqRadio1.Ping() == IPStatus.Success) {
					Gtk.Application.Invoke(delegate {
						eventboxPingSender.Visible = false;
					});
					if (reqCAIRadio1.Ping() == IPStatus.Success) {
						Gtk.Application.Invoke(delegate {
							eventboxPingSender.Visible = false;
						});
						// LOCAL_ROUTE ends the chain after radio 1's CAI address, so the radio 2
						// and receiver requests are built but never pinged.
						if (pingType != PingType.LOCAL_ROUTE) {
							if (reqRadio2.Ping() == IPStatus.Success) {	
								Gtk.Application.Invoke(delegate {
									eventboxPingSender.Visible = false;
								});
								if (reqCAIReceiver.Ping() == IPStatus.Success) {
									Gtk.Application.Invoke(delegate {
										eventboxPingSender.Visible = false;
									});
								} else {
									Gtk.Application.Invoke(delegate {
										ShowError = new ErrorDelegate(RemoteErrorDelegate);
										eventboxPingSender.Visible = true;
										// The same failing hop gets a different error caption
										// depending on whether the chain ends at the local or a
										// remote machine.
										if (pingType == PingType.LOCAL_NO_ROUTE) {
											labelError.LabelProp = "<span foreground='red'>[Local computer]</span>";
										} else {
											labelError.LabelProp = "<span foreground='red'>[Remote computer]</span>";
										}
									});
								}
							} else {
								Gtk.Application.Invoke(delegate {
									ShowError = new ErrorDelegate(Radio2ErrorDelegate);
									eventboxPingSender.Visible = true;
									if (pingType == PingType.LOCAL_NO_ROUTE) {
										labelError.LabelProp = "<span foreground='red'>[Local radio]</span>";
									} else {
										labelError.LabelProp = "<span foreground='red'>[Remote radio]</span>";
									}
								});
							}
						}
					} else {
						Gtk.Application.Invoke(delegate {
							ShowError = new ErrorDelegate(CAIRadio1ErrorDelegate);
							eventboxPingSender.Visible = true;
							labelError.LabelProp = "<span foreground='red'>[CAI local radio]</span>";
						});
					}
				} else {
					Gtk.Application.Invoke(delegate {
						ShowError = new ErrorDelegate(Radio1ErrorDelegate);
						eventboxPingSender.Visible = true;
						labelError.LabelProp = "<span foreground='red'>[Local radio]</span>";
					});
				}
			} else {
				Gtk.Application.Invoke(delegate {
					ShowError = new ErrorDelegate(LocalErrorDelegate);
					eventboxPingSender.Visible = true;
					labelError.LabelProp = "<span foreground='red'>[Local computer]</span>";
				});
			}

			// Posted after the branch's own update, so the error label and icon copy the link's
			// final visibility, and Retry is enabled again only once the chain is finished.
			Gtk.Application.Invoke(delegate {
				buttonRetry.Sensitive = true;
				labelError.Visible = eventboxPingSender.Visible;
				imageError.Visible = eventboxPingSender.Visible;
			});
		}


		/// <summary>
		/// Aborts the worker and waits in Join until it has unwound. Ping's finally block clears
		/// keepPinging on the way out, which stops the idle animation. Retry calls this same method
		/// before starting a new worker.
		/// </summary>
		protected virtual void OnButtonCancelClicked (object sender, System.EventArgs e) {
			try {
				pingThread.Abort();
				pingThread.Join();
			} catch (ThreadAbortException) {
				Thread.ResetAbort();
			}
		}


		/// <summary>
		/// Puts the widgets back to their starting state: icons, labels and bars greyed out, bars
		/// emptied, and every ok/error image and the error area hidden. The work is posted through
		/// Invoke, so it can be called from any thread.
		/// </summary>
		private void disableAll() {
			Gtk.Application.Invoke( delegate {
				imageSender.Sensitive = false;
				imageRadio1.Sensitive = false;
				imageRadio2.Sensitive = false;
				imageReceiver.Sensitive = false;

				labelIPSender.Sensitive = false;
				labelIPRadio1.Sensitive = false;
				labelIPCAIRadio1.Sensitive = false;
				labelIPRadio2.Sensitive = false;
				labelIPReceiver.Sensitive = false;

				progressbarSender.Sensitive = false;
				progressbarSender.Fraction = 0.0;
				progressbarRadio1.Sensitive = false;
				progressbarRadio1.Fraction = 0.0;
				progressbarRadio2.Sensitive = false;
				progressbarRadio2.Fraction = 0.0;
				progressbarReceiver.Sensitive = false;
				progressbarReceiver.Fraction = 0.0;

				eventboxPingSender.Visible = false;
				labelError.Visible = eventboxPingSender.Visible;
				imageError.Visible = eventboxPingSender.Visible;

				imageErrorCAIRadio1.Visible = false;
				imageErrorRadio1.Visible = false;
				imageErrorRadio2.Visible = false;
				imageErrorReceiver.Visible = false;
				imageErrorSender.Visible = false;
				imageOkCAIRadio1.Visible = false;
				imageOkRadio1.Visible = false;
				imageOkRadio2.Visible = false;
				imageOkReceiver.Visible = false;
				imageOkSender.Visible = false;
			}
			);
		}


		/// <summary>
		/// Stops any running worker, then resets the widgets and starts a new pass over the hops
		/// with a fresh thread.
		/// </summary>
		protected virtual void OnButtonRetryClicked (object sender, System.EventArgs e) {
			OnButtonCancelClicked(sender, e);
			disableAll();
			StartThreadPing();
		}


		/// <summary>
		/// A Thread can be started only once, so each pass creates a new Thread object and stores
		/// it for Close and Retry to abort.
		/// </summary>
		private void StartThreadPing() {
			pingThread = new Thread(new ThreadStart(PingIPs));
			pingThread.Start();
		}


		/// <summary>
		/// One hop of the chain: an address plus the widgets that show its progress and result.
		/// keepPinging is shared between the worker thread that runs Ping and the idle callback on
		/// the GTK main loop that animates the bar.
		/// </summary>
		class ObjectRequest {
			private Gtk.Image imgItem;
			private string ip;
			private Gtk.Label label;
			private Gtk.Image imgOk;
			private Gtk.Image imgError;
			private Gtk.ProgressBar pb;
			private bool keepPinging;

			public ObjectRequest(Gtk.Image imgItem, string ip, Gtk.Label label, 
					Gtk.Image imgOk, Gtk.Image imgError, Gtk.ProgressBar pb) {

				this.imgItem = imgItem;
				this.ip = ip;
				this.label = label;
				this.imgOk = imgOk;
				this.imgError = imgError;
				this.pb = pb;
				this.keepPinging = false;

				Gtk.Application.Invoke(delegate {
					label.Text = ip;
				});
			}

			/// <summary>
			/// Order matters here. The flag is set before AnimateProgressBar so the idle callback
			/// keeps running. The blocking PingIP call follows, and the flag is cleared afterwards
			/// so the callback removes itself. If PingException is thrown, status stays Unknown, so
			/// the error image is shown with the exception's base message as its tooltip. The bar
			/// is then filled, and the chosen image is made visible on the GTK thread.
			/// </summary>
			public IPStatus Ping() {
				IPStatus status = IPStatus.Unknown;

				keepPinging = true;

				Gtk.Application.Invoke(delegate {
					imgItem.Sensitive = true;
					label.Sensitive = true;

					pb.BarStyle = ProgressBarStyle.Continuous;
				});

				AnimateProgressBar();

				string result = string.Empty;

				try {
					result = PingIP(out status);
				} catch (PingException e) {
					keepPinging = false;
					result = e.GetBaseException().Message;
				} finally {
					// also when the ping thread is aborted: the animation stops
					keepPinging = false;
				}

				keepPinging = false;

				System.Threading.Thread.Sleep(200);

				Gtk.Image img = null;
				if (status == System.Net.NetworkInformation.IPStatus.Success) {
					img = imgOk;
				} else {
					img = imgError;
				}

				Gtk.Application.Invoke(delegate {
					pb.Fraction = 1.0;
					label.TooltipText = result;
					img.TooltipText = result;
					img.Visible = true;
				});

				return status;
			}

			/// <summary>
			/// Registers an idle callback that GLib keeps calling for as long as it returns true;
			/// once keepPinging is false it returns false and is removed. It pulses the bar at most
			/// once every 100 ms. For example, with lastTime 1000 and TickCount 1150 the difference
			/// is 150, so it pulses and sets lastTime to 1150.
			/// </summary>
			private void AnimateProgressBar() {
				int lastTime = Environment.TickCount;
				GLib.Idle.Add(delegate {
					pb.Sensitive = true;
					
					if (Environment.TickCount - lastTime > 100) {
						pb.Pulse();
						lastTime = Environment.TickCount;
					}
					
					return keepPinging;
				});
			}

			/// <summary>
			/// Sends one echo request with the TIMEOUT limit and disposes the Ping object
			/// afterwards. On Success the result text is the round-trip time, such as "12 ms".
			/// Otherwise it is the status name, such as "TimedOut". A PingException thrown by Send
			/// passes up to Ping's catch block.
			/// </summary>
			private string PingIP(out IPStatus status) {
				string result = string.Empty;
				PingReply reply;
				using (Ping ping = new Ping()) {
					reply = ping.Send(ip, TIMEOUT);
				}
				status = reply.Status;

				if (reply.Status != IPStatus.Success) {
					result = reply.Status.ToString();
				} else {
					result = reply.RoundtripTime + " ms";
				}
				return result;
			}				
		}


		/// <summary>
		/// Each help handler posts a modal WhatIsWrongDlg with fixed advice for one failing hop,
		/// then destroys it after Run returns. This one belongs to the sender hop.
		/// </summary>
		private void LocalErrorDelegate() {
			Gtk.Application.Invoke(delegate {
				WhatIsWrongDlg dlg = new WhatIsWrongDlg("The reason below might be the cause of failing ping:\n\n" +
					"1. The radio might be turned off, uncharged or unplugged.\n\nNOTE: " +
					"If the route that was added was not persistent, it's likely " +
					"that it was lost when the radio turned off uncharged or unplugged. " +
					"Please make sure there is a route added for a local radio.");
				dlg.Run();
				dlg.Destroy();
			});
		}

		/// <summary>
		/// Help for a failed ping of radio 1's network address.
		/// </summary>
		private void Radio1ErrorDelegate() {
			Gtk.Application.Invoke(delegate {
				WhatIsWrongDlg dlg = new WhatIsWrongDlg("The reason below might be the cause of failing ping:\n\n1. The radio might be turned off, uncharged or unplugged.");
				dlg.Run();
				dlg.Destroy();
			});
		}

		/// <summary>
		/// Help for a failed ping of radio 1's CAI address.
		/// </summary>
		private void CAIRadio1ErrorDelegate() {
			Gtk.Application.Invoke(delegate {
				WhatIsWrongDlg dlg = new WhatIsWrongDlg("One of the reasons below might be the cause of failing ping:\n\n" +
					"1. The radio might be turned off, uncharged or unplugged.\n" +
					"2. Check if the CAI Network IP ends with zero. If so that means that the application " +
					"read an invalid value for the radio ID. Please: Turn off the radio, then unplug it. Turn it on, and " +
					"plug it again. Go back to the route screen and try to redo the process.\n" +
					"3. Check if the CAI Network ID matches the CAI Network ID in the radio (check with CPS).");
					dlg.Run();
					dlg.Destroy();
			});
		}

		/// <summary>
		/// Help for a failed ping of radio 2; PingIPs chooses it for both LOCAL_NO_ROUTE and
		/// REMOTE.
		/// </summary>
		private void Radio2ErrorDelegate() {
			Gtk.Application.Invoke(delegate {
				WhatIsWrongDlg dlg = new WhatIsWrongDlg("One of the reasons below might be the cause of failing ping:\n\n" +
				"1. The radio might be turned off, uncharged or unplugged.\n" +
				"2. The radio might not be set up in the same repeater.\n" +
				"3. The radio might not be in the same frequency of the local radio.\n" +
				"4. The computer might not be with the firewall turned off.\n" +
				"5. Check if the CAI Network ID matches the CAI Network ID in the radio (check with CPS).");
				dlg.Run();
				dlg.Destroy();
			});
		}

		/// <summary>
		/// Help for a failed ping of the last hop, the receiver address.
		/// </summary>
		private void RemoteErrorDelegate() {
			Gtk.Application.Invoke(delegate {
				WhatIsWrongDlg dlg = new WhatIsWrongDlg("One of the reasons below might be the cause of failing ping:" +
				"\n\n1. The computer might not have a radio connect to it." +
				"\n2. The radio might not be in the same frequency of the local radio." +
				"\n3. The radio might not be set up in the same repeater." +
				"\n4. The computer might not be with the firewall turned off." +
				"\n5. The network interface might not be created in the computer.");
				dlg.Run();
				dlg.Destroy();
			});
		}


		/// <summary>
		/// Sets a hand cursor on the dialog's window while the pointer is over the link; the leave
		/// handler sets it back to an arrow.
		/// </summary>
		protected virtual void OnEventboxPingSenderEnterNotifyEvent (object o, Gtk.EnterNotifyEventArgs args) {
			GdkWindow.Cursor = new Cursor(CursorType.Hand1);
		}


		protected virtual void OnEventboxPingSenderLeaveNotifyEvent (object o, Gtk.LeaveNotifyEventArgs args) {
			GdkWindow.Cursor = new Cursor(CursorType.Arrow);
		}

		/// <summary>
		/// Opens the help stored by the last failing hop. Nothing happens while ShowError is still
		/// null, before any hop has failed.
		/// </summary>
		protected virtual void OnEventboxPingSenderButtonPressEvent (object o, Gtk.ButtonPressEventArgs args) {
			if (ShowError != null) {
				ShowError();
			}
		}


		/// <summary>
		/// Shows or hides parts of the diagram for pingType. LOCAL_ROUTE hides the CAI image and
		/// the whole second row. REMOTE shows the second arrow and the receiver's icon and bar.
		/// LOCAL_NO_ROUTE shows the third arrow and keeps the receiver label, but moves it, because
		/// PingIPs points that hop at the sender's widgets.
		/// </summary>
		private void AdjustScreen() {
			imageCAI.Visible = (pingType != PingType.LOCAL_ROUTE);
			imageArrow2.Visible = (pingType == PingType.REMOTE);
			imageRadio2.Visible = (pingType != PingType.LOCAL_ROUTE);
			progressbarRadio2.Visible = (pingType != PingType.LOCAL_ROUTE);
			labelIPRadio2.Visible = (pingType != PingType.LOCAL_ROUTE);
			imageArrow3.Visible = (pingType == PingType.LOCAL_NO_ROUTE);
			imageReceiver.Visible = (pingType == PingType.REMOTE);
			progressbarReceiver.Visible = (pingType == PingType.REMOTE);
			labelIPReceiver.Visible = (pingType != PingType.LOCAL_ROUTE);
			// The window height is cut to WIN_MIN_SIZE and the error area moves up to match: label
			// at Y 125, icon at 125 + 8 = 133, link at 133 + 8 = 141.
			if (pingType == PingType.LOCAL_ROUTE) {
				this.HeightRequest = WIN_MIN_SIZE;
				imageCAI.Visible = false;
				Fixed.FixedChild fixedChildLabelError = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.labelError]));
				Fixed.FixedChild fixedChildImageError = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageError]));
				Fixed.FixedChild fixedChildSolution = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.eventboxPingSender]));
				fixedChildLabelError.Y = 125;
				fixedChildImageError.Y = fixedChildLabelError.Y + 8;
				fixedChildSolution.Y = fixedChildImageError.Y + 8;
			} else if (pingType == PingType.LOCAL_NO_ROUTE) {
				Fixed.FixedChild fixedPBSender = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.progressbarSender]));
				Fixed.FixedChild fixedIpReceiver = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.labelIPReceiver]));
				Fixed.FixedChild fixedImageOkReceiver = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageOkReceiver]));
				
				Fixed.FixedChild fixedImageErrorReceiver = ((global::Gtk.Fixed.FixedChild)(this.fixed1 [this.imageErrorReceiver]));
				
				fixedIpReceiver.X = fixedPBSender.X;
				fixedIpReceiver.Y = fixedPBSender.Y + progressbarSender.HeightRequest + 8;
				
				fixedImageOkReceiver.X = fixedIpReceiver.X + labelIPReceiver.WidthRequest + 2;
				fixedImageOkReceiver.Y = fixedIpReceiver.Y + 1;
				
				fixedImageErrorReceiver.X = fixedImageOkReceiver.X;
				fixedImageErrorReceiver.Y = fixedImageOkReceiver.Y;
			}
		}
	}
}
