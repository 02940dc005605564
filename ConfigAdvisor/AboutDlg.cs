/*
 * Builds and shows a modal About dialog entirely in code. Build fills the content area with a
 * fixed-position container that holds an embedded image and four labels, which AddLabel places at
 * set coordinates. It then puts a stock OK button in the action area. AddLabel adds to fixed1, so
 * it can only run after Build has created that container. Build ends by calling Show, so
 * constructing the dialog is enough to display it.
 */
using System;
using Gtk;
using Mono.Unix;
using Stetic;

namespace ConfigAdvisor
{


	/// <summary>
	/// Works as an "About" window showing info about the application.
	/// </summary>
	public class AboutDlg : Gtk.Dialog
	{	
		private Gtk.Fixed fixed1;
		private Gtk.Image image600;
		private Gtk.Label label1;
		private Gtk.Label label2;
		private Gtk.Label label3;
		private Gtk.Label label4;
		private Gtk.Button buttonOk;
		
		public AboutDlg()
		{
			this.Build();	
		}
		
		/**
		 * Builds the layout of the dialog.
		 */
		protected virtual void Build()
		{
			Gui.Initialize(this);
			this.Name = "ConfigAdvisor.AboutDlg";
			this.Title = Catalog.GetString("About");
			// The icon is read from a resource embedded in the assembly, so this string must match
			// the embedded resource name exactly.
			this.Icon = Gdk.Pixbuf.LoadFromResource("ConfigAdvisor.img.radio.ico");
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.Modal = true;
			
			// content area
			Gtk.VBox dialogVBox = this.VBox;
			dialogVBox.Name = "dialog1_VBox";
			dialogVBox.BorderWidth = 2;
			
			fixed1 = new Gtk.Fixed();
			fixed1.HeightRequest = 200;
			fixed1.Name = "fixed1";
			// With no window of its own, the Fixed draws onto its parent's window.
			fixed1.HasWindow = false;
			
			image600 = new Gtk.Image();
			image600.WidthRequest = 100;
			image600.HeightRequest = 200;
			image600.Name = "image600";
			image600.Pixbuf = Gdk.Pixbuf.LoadFromResource("ConfigAdvisor.img.about.png");
			// The image is added without coordinates, so it sits at (0,0) and fills the left 100
			// pixels; the labels at X=150 sit to its right.
			fixed1.Add(image600);
			
			// Labels are spaced 25 pixels apart (Y = 20, 45, 70, 95), all within the 200-pixel
			// height requested for fixed1.
			label1 = AddLabel("label1", "GARLEVIK Config Advisor", 20);
			label2 = AddLabel("label2", "Version 01.00", 45);
			label3 = AddLabel("label3", "Copyright (C) 2011 Pritatro Solutions, Inc", 70);
			label4 = AddLabel("label4", "Uses GTK# 2.12.10 licensed under LGPL", 95);
			
			dialogVBox.Add(fixed1);
			// Child properties are found by indexing the box with the widget, which works only
			// after Add. Position 0 keeps the area at the top, and Expand/Fill false keep it at
			// its requested size on resize.
			Gtk.Box.BoxChild fixedChild = (Gtk.Box.BoxChild) dialogVBox[fixed1];
			fixedChild.Position = 0;
			fixedChild.Expand = false;
			fixedChild.Fill = false;
			
			// action area
			Gtk.HButtonBox actionArea = this.ActionArea;
			actionArea.Name = "dialog1_ActionArea";
			actionArea.Spacing = 10;
			actionArea.BorderWidth = 5;
			actionArea.LayoutStyle = Gtk.ButtonBoxStyle.End;
			
			buttonOk = new Gtk.Button();
			buttonOk.CanDefault = true;
			buttonOk.CanFocus = true;
			buttonOk.Name = "buttonOk";
			buttonOk.UseStock = true;
			buttonOk.UseUnderline = true;
			buttonOk.Label = "gtk-ok";
			// Packs the button into the action area and makes a click emit the Ok response, so
			// actionArea can be indexed by the button next.
			this.AddActionWidget(buttonOk, Gtk.ResponseType.Ok);
			Gtk.ButtonBox.ButtonBoxChild okChild = (Gtk.ButtonBox.ButtonBoxChild) actionArea[buttonOk];
			okChild.Expand = false;
			okChild.Fill = false;
			
			// Show on the dialog alone does not show the widgets created above, so ShowAll is
			// called on the child.
			if (this.Child != null)
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 400;
			this.DefaultHeight = 245;
			this.Show();
		}
		
		/**
		 * Creates a label and places it in the fixed container.
		 * 
		 * @param name widget name
		 * @param text text of the label
		 * @param y vertical position of the label
		 * @return the label created
		 */
		private Gtk.Label AddLabel(string name, string text, int y)
		{
			Gtk.Label label = new Gtk.Label();
			label.Name = name;
			// The English literal is the lookup key in the translation catalog.
			label.LabelProp = Catalog.GetString(text);
			fixed1.Add(label);
			
			Gtk.Fixed.FixedChild child = (Gtk.Fixed.FixedChild) fixed1[label];
			child.X = 150;
			child.Y = y;
			
			return label;
		}
	}
}
