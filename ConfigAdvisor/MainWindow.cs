/*
 * Drives a four-page wizard held in a Gtk notebook. Page 0 chooses between searching for radios or
 * loading a saved configuration. Page 1 searches for attached radios on a worker thread while a
 * progress bar pulses. Page 2 lists the local radios so their network IDs can be edited and routes
 * added. Page 3 shows local and remote radios for ping, message, port-scan and ARS actions. Two
 * ListStores share one column layout and are sorted by radio type; storeLocal holds radios found
 * on the system, storeRemote holds radios added by hand or loaded as UNKNOWN, and each has its own
 * RadioController. lastPage records the page the user came from, and ShowError holds the dialog to
 * open when a red error label is clicked.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gtk;
using Gdk;
using ConfigAdvisor;
using Garlevik;
using Garlevik.Ars;

namespace ConfigAdvisor
{
	public partial class MainWindow: Gtk.Window
	{
		/// <summary>
		/// These two values are written into the bool fourth column of each row appended by
		/// AddStore; true marks a portable radio and false any other type.
		/// </summary>
		private const bool IS_PORTABLE = true;
		private const bool IS_MOBILE = false;
		/// <summary>
		/// Column indexes into every store built by CreateStore: 0 is the display name, 1 the
		/// RadioInfo, 2 the icon and 3 the bool type flag.
		/// </summary>
		private const int NAME_POSITION = 0;
		private const int RADIO_POSITION = 1;
		private const int ICON_POSITION = 2;
		/// <summary>
		/// TYPE_POSITION is also used as the sort column id, but SortFunc orders rows by the
		/// RadioInfo in column 1, so the bool values in column 3 do not decide the order.
		/// </summary>
		private const int TYPE_POSITION = 3;
		private const string IP = ".0.0.0";
		private const string RADIO_MASK = "255.0.0.0";
		private const string GROUP_MASK = "255.255.255.0";
		private const int TIMEOUT = 5000;
		
		/// <summary>
		/// A new thread object is assigned on each search, and the Cancel button aborts whichever
		/// one was started last.
		/// </summary>
		private Thread searchRadios;
		/// <summary>
		/// Set by the search thread and read by the idle handler in AnimateProgressBar; the pulse
		/// handler stays registered only while this is true.
		/// </summary>
		private bool keepSearching;
		
		/// <summary>
		/// storeLocal is replaced by a new store on every search (see FillStore), so code must read
		/// the field again rather than keep an old reference.
		/// </summary>
		private Gtk.ListStore storeLocal;
		private Gtk.ListStore storeRemote;
		/// <summary>
		/// rc works on the local store and rcRemote on the remote one; duplicate checks for names
		/// and ID pairs usually query both.
		/// </summary>
		private RadioController rc;
		private RadioController rcRemote;
		/// <summary>
		/// Holds the route state that decides the route icons, the Next button on page 2 and which
		/// radios can be paired for a ping.
		/// </summary>
		private RouteController route;
		/// <summary>
		/// Starts at 1, is passed to AddRadioDlg, and is incremented only after a radio is actually
		/// added, either by hand or from the ARS window.
		/// </summary>
		private int numManualRadios = 1;
		/// <summary>
		/// Written just before every navigation that can lead to a search; ThreadSearchLocalRadios
		/// reads it to pick the page shown once the search ends.
		/// </summary>
		private int lastPage = 0;
		
		//To know what is wrong
		private delegate void ErrorDelegate();
		/// <summary>
		/// Starts as null and is assigned each time an error label is made visible, so a click on
		/// the error box opens the dialog for the latest error.
		/// </summary>
		private ErrorDelegate ShowError = null; 

		public MainWindow(): base(Gtk.WindowType.Toplevel)
		{
			// Build creates the designer widgets; they must exist before the stores, controllers
			// and event handlers below refer to them.
			Build();
			// These notebook and window settings are queued to run on the Gtk main loop instead of
			// being applied at once.
			Gtk.Application.Invoke( delegate 
			{
				notebookWizard.ShowTabs = false;
				notebookWizard.CurrentPage = 0;
				this.WindowPosition = WindowPosition.CenterAlways;
			} );
			// Both stores are created before the controllers because each controller is built
			// around its store.
			storeLocal = CreateStore();
			storeRemote = CreateStore();
			rc = new RadioController( storeLocal, RADIO_POSITION );
			rcRemote = new RadioController(storeRemote, RADIO_POSITION);
			route = new RouteController();
			
			#region HELP FILE FOR EACH PAGE
			// All three help event boxes share one handler, so every page opens the same help
			// file.
			this.eventboxHelpPage1.ButtonPressEvent += new ButtonPressEventHandler(eventboxHelpPage1_ButtonPressEvent);
			this.eventboxHelpPage3.ButtonPressEvent += new ButtonPressEventHandler(eventboxHelpPage1_ButtonPressEvent);
			this.eventboxHelpPage4.ButtonPressEvent += new ButtonPressEventHandler(eventboxHelpPage1_ButtonPressEvent);
			#endregion
		}
		
		
		#region USER INTERFACE FUNCTIONS
		/// <summary>
		/// Builds the help file path from the application path and opens it through the system's
		/// default handler for that file type. If the file is missing, an error message is shown
		/// instead. Any exception from starting the process is swallowed, so a click can silently
		/// do nothing.
		/// </summary>
		private void eventboxHelpPage1_ButtonPressEvent(object o, ButtonPressEventArgs args) 
		{
			try 
			{
				if(System.IO.File.Exists(System.IO.Path.Combine(Resources.APPLICATION_PATH, Resources.HELP_FILE)))
				{
					System.Diagnostics.Process.Start(System.IO.Path.Combine(Resources.APPLICATION_PATH, Resources.HELP_FILE));			                    
				}
				else 
				{
					Message.ShowMessage(this, Gtk.MessageType.Error, "Config Advisor", Gtk.ButtonsType.Ok, Resources.HELP_FILE_NOT_FOUND);
				}
			} 
			catch(Exception) {}
		}
		

		private Gtk.ListStore CreateStore() 
		{
			// The column types follow the *_POSITION constants: string name, RadioInfo, Pixbuf
			// icon and bool type flag.
			Gtk.ListStore store = new Gtk.ListStore(typeof(string), typeof(RadioInfo), typeof(Gdk.Pixbuf), typeof(bool));
			// Registering the sort function and then making its column id the active sort keeps
			// rows ordered by radio type as they are appended.
			store.SetSortFunc(TYPE_POSITION, new Gtk.TreeIterCompareFunc(SortFunc));
			store.SetSortColumnId(TYPE_POSITION, Gtk.SortType.Ascending);
			return store;
		}
		
		/// <summary>
		/// Subtracts the integer values of the two RadioType enums, so the result is negative, zero
		/// or positive when a's type is lower than, equal to or higher than b's. Under the
		/// ascending sort, lower enum values come first. Both rows must hold a RadioInfo in column
		/// 1.
		/// </summary>
		private int SortFunc(Gtk.TreeModel model, Gtk.TreeIter a, Gtk.TreeIter b) 
		{
			int val;
			RadioInfo ra = (RadioInfo)model.GetValue(a, RADIO_POSITION);
			RadioInfo rb = (RadioInfo)model.GetValue(b, RADIO_POSITION);
			val = ((int)ra.Type) - ((int)rb.Type);
			return val;
		}
		
		/*Method that recreates the local radio store with the connected radios*/
		private void FillStore() 
		{
			storeLocal = CreateStore();
			rc.UpdateStore(storeLocal);
			AddStore(storeLocal);
		}
		
		/// <summary>
		/// Reads the current radios from the system and appends one row per radio to the given
		/// store. A radio whose ID and CAI network ID match an entry in the remote controller is
		/// first removed from there, so it is not listed as both local and remote. Any exception
		/// ends the loop silently, and the rows appended before it remain.
		/// </summary>
		private void AddStore(ListStore store) 
		{
			try 
			{
				ICollection<RadioInfo> radios = RadioInfo.GetRadioInfo();
				foreach(RadioInfo r in radios) 
				{
					if(rcRemote.RadioAlreadyExists(r.ID.ToString(), r.CaiNetworkID.ToString())) 
					{
						rcRemote.RemoveRadio(r.ID.ToString(), r.CaiNetworkID.ToString(), true);
					}
					
					Gdk.Pixbuf icon = null;
					// The icon is chosen from two facts: portable or not, and route or not. Every
					// non-portable type, including UNKNOWN and REPEATER, gets a mobile icon.
					bool hasRoute = route.RouteAddedForRadio(r);
					if(r.Type == RadioType.PORTABLE) 
					{
						if(hasRoute) 
						{
							icon = Resources.LoadIcon(Resources.IMG_RADIO_PORTABLE_ROUTE);
						}
						else 
						{
							icon = Resources.LoadIcon(Resources.IMG_PORTABLE_RADIO);
						}
					}
					else 
					{
						if(hasRoute) 
						{
							icon = Resources.LoadIcon(Resources.IMG_MOBILE_ROUTE);
						}
						else 
						{
							icon = Resources.LoadIcon(Resources.IMG_MOBILE_RADIO);							
						}
					}
					store.AppendValues(r.DeviceName, r, icon, r.Type == RadioType.PORTABLE ? IS_PORTABLE : IS_MOBILE);					
				}
			}
			catch(Exception)
			{
			}
		}
		
		/// <summary>
		/// Walks the store from its first row and removes rows whose radio name no longer appears
		/// among the radios the system reports. Matching is by DeviceName only. Rows without a
		/// RadioInfo and rows of UNKNOWN type are always kept.
		/// </summary>
		private void RemoveStore(ListStore store) 
		{
			bool hasRadio;
			RadioInfo r;
			TreeIter iter;
			
			store.GetIterFirst(out iter);
			ICollection<RadioInfo> radios = RadioInfo.GetRadioInfo();
			do
			{
				hasRadio = false;
				r = (RadioInfo)store.GetValue(iter, RADIO_POSITION);
				foreach(RadioInfo r2 in radios) 
				{
					if(r != null && r.DeviceName.Equals(r2.DeviceName)) 
					{
						hasRadio = true;
						break;
					}
				}
				if(!hasRadio && r != null && r.Type != RadioType.UNKNOWN)
				{
					store.Remove(ref iter);
				}
			}
			while(store.IterNext(ref iter));			
		}
		
		/*Helper method that sets the store to the icon view*/
		private void SetIconView(IconView view, ListStore store) 
		{
			// Binds the store to the view with single selection, showing the name column as text
			// and the icon column as the picture.
			view.Model = store;
			view.SelectionMode = SelectionMode.Single;
			view.TextColumn = NAME_POSITION;
			view.PixbufColumn = ICON_POSITION;
			view.GrabFocus();
			view.ShowAll();
		}
		
		/*Method to refresh local radio icon view*/
		private void BuildIconView(IconView view) 
		{
			// FillStore swaps storeLocal, so the view must be rebound to the new field value
			// afterwards.
			FillStore();
			SetIconView(view, storeLocal);
		}
		#endregion

		protected void OnDeleteEvent(object sender, DeleteEventArgs a)
		{
			// Quits the main loop; setting RetVal to true marks the delete event as handled.
			Application.Quit();
			a.RetVal = true;
		}
		
		#region SEARCH LOCAL RADIOS
		/*This method invokes a thread to search for connected radios*/
		private void SearchLocalRadios() 
		{
			// Runs the search off the main loop so the window keeps redrawing and the progress bar
			// can pulse.
			searchRadios = new Thread( new ThreadStart( ThreadSearchLocalRadios ) );
			searchRadios.Start();
		}
		
		/*This method runs in a separate thread and searches for local radios*/
		private void ThreadSearchLocalRadios()
		{
			try
			{
				// The flag must be set before AnimateProgressBar registers its idle handler;
				// otherwise the first callback would return false and remove itself at once.
				keepSearching = true;
				AnimateProgressBar();
				// Runs on the worker thread. The new storeLocal is not shown until the queued
				// delegate below rebinds iconviewRadios.
				FillStore();
				// Clearing the flag makes the idle handler return false on its next run, which
				// stops the pulsing.
				keepSearching = false;
				// Widget changes are queued to the main loop instead of being made from the worker
				// thread.
				Gtk.Application.Invoke( delegate 
				{
					try
					{
						SetIconView(iconviewRadios, storeLocal);
						// lastPage 0 or 2 leads to the radio list on page 2. lastPage 3, reached
						// through Refresh on page 3, returns to page 3 only if some local radio
						// still has a route; otherwise it shows the route-lost error and stays on
						// page 2. Any other value leaves the current page unchanged.
						switch(lastPage) 
						{
							case 0:
							case 2:
								notebookWizard.CurrentPage = 2;
								break;
							case 3:
							{
								if(!route.IsThereAnyRouteForRadios(storeLocal, RADIO_POSITION)) 
								{
									labelErrorEndScreen.LabelProp = "<span foreground='red'>[Route was lost]</span>";
									this.labelErrorEndScreen.Visible = true;
									this.ShowError = new ErrorDelegate(this.RouteLostError);									
									notebookWizard.CurrentPage = 2;
								}
								else 
								{
									this.labelErrorEndScreen.Visible = false;
									notebookWizard.CurrentPage = 3;
								}
								break;
							}
						}
					}
					catch(Exception)
					{
					}
				} );
			}
			catch(Exception)
			{
			}
		}
		
		/*This method animates the progress bar while searching local radios*/
		private void AnimateProgressBar() 
		{
			// Captured by the idle closure. Starting at 0 makes the first callback pulse right
			// away.
			int lastTime = 0;
			GLib.Idle.Add ( delegate 
		    {
		    	try
		    	{
		        	// Pulses at most once every 100 ms. For example, with lastTime at 4950 a tick
		        	// count of 5000 gives 50 and no pulse, while 5060 gives 110 and pulses.
		        	if(Environment.TickCount - lastTime > 100) 
		        	{
		            	progressbar1.Pulse();
		            	lastTime = Environment.TickCount;
		        	}
		    	}
		    	catch(Exception)
		    	{
		    	}
		        // Returning false removes this idle handler from the main loop.
		        return keepSearching;
		    } );
		}
		
		/*This method is triggered when user cancels search local radios and return to mainscreen1*/
		protected virtual void OnButtonCancelClicked (object sender, System.EventArgs e)
		{
			// Clears the flag so the pulse handler removes itself, waits 100 ms, aborts the worker
			// thread and steps back one page.
			keepSearching = false;
			Thread.Sleep(100);
			searchRadios.Abort();
			notebookWizard.CurrentPage--;
		}
		#endregion
		
		
		#region SWITCH PAGE'S EVENT DEALER
		/*This method performs actions for each event for each page on switch*/
		protected virtual void OnNotebookWizardSwitchPage (object o, Gtk.SwitchPageArgs args)
		{
			// Reacts after the page changes. Setting CurrentPage inside this handler switches the
			// page again and re-enters it with the new page number.
			switch(args.PageNum) 
			{
				case 1:
					//Mainscreen2
					this.eventboxErrorMainScreen.Visible = false;
					this.labelErrorMainScreen.Visible = false;
					this.imageErrorMainScreen.Visible = false;
					// Arriving on page 1 always starts a new search; the search thread then moves
					// the wizard on by itself.
					SearchLocalRadios();
				break;
				
				case 2:
					// The editing controls stay disabled until a radio is selected. Next is
					// enabled only when some local radio already has a route.
					buttonAddRoute.Sensitive = false;
					buttonEditRoute.Sensitive = false;
					buttonUpdateValues.Sensitive = false;
					buttonNext.Sensitive = route.IsThereAnyRouteForRadios(storeLocal, RADIO_POSITION);
					entryRadioID.Sensitive = false;
					entryNetID.Sensitive = false;
					entryGrpNetID.Sensitive = false;
					entryRadioName.Sensitive = false;
					entryCaiIP.Sensitive = false;
					entryNetIP.Sensitive = false;
					entryService.Sensitive = false;
					entryRadioType.Sensitive = false;
					ClearEntries(entryRadioID, entryNetID, entryGrpNetID, entryRadioName, entryCaiIP, entryNetIP, entryService, entryRadioType); 
					// With no radios the wizard goes back to page 0 with a connection error.
					// Duplicates also send it back, but route icons are still refreshed.
					// ExistsDuplicatedRadios may set an invalid-ID label without returning true;
					// in that case the page stays at 2 with the label showing.
					if(rc.NumRadiosInView(iconviewRadios) == 0) 
					{
						labelErrorMainScreen.LabelProp = "<span foreground='red'>[Could not find local radios]</span>";
						this.labelErrorMainScreen.Visible = true;
						this.ShowError = new ErrorDelegate(this.ConnectionError);						
						notebookWizard.CurrentPage = 0;
					}
					else 
					{
						if(ExistsDuplicatedRadios()) 
						{
							this.labelErrorMainScreen.LabelProp = "<span foreground='red'>[Duplicated radios found]</span>";
							this.labelErrorMainScreen.Visible = true;
							this.ShowError = new ErrorDelegate(this.DuplicatedError);
							notebookWizard.CurrentPage = 0;
						}
						RefreshIconRouteLocalRadios();
					}
					#region SHOW CONNECTION PROBLEM
					// Keeps the clickable error box and its image in step with the label,
					// whichever branch set it.
					this.eventboxErrorMainScreen.Visible = this.labelErrorMainScreen.Visible;
					this.imageErrorMainScreen.Visible = this.labelErrorMainScreen.Visible;
					#endregion
					iconviewRadios.UnselectAll();
					break;
				
				case 3:
					this.labelErrorEndScreen.Visible = false;
					SetIconView(iconviewRadios, storeLocal);
                	iconviewRadios.UnselectAll();
					SetIconView(iconviewRadios1, storeLocal);
					iconviewRadios1.UnselectAll();
                    SetIconView(iconviewRemoteRadios, storeRemote);
                    iconviewRemoteRadios.UnselectAll();
                    // Port scan needs two radios, so the button is enabled only when GetNRadios
                    // returns at least two for the second local view.
                    List<RadioInfo> radios = rc.GetNRadios(2,this.iconviewRadios1);
                    this.buttonPortScan.Sensitive = radios.Count >= 2;					
					break;
				
				default:
					break;
			}
		}
		#endregion
		
		#region SEARCH AND EDIT 
		/*This method checks if there are any duplicated radios, this can happen if one radio is changed in the CPS*/
		private bool ExistsDuplicatedRadios() 
		{
			bool dup = false;
			RadioInfo ri = null; 
			TreeIter iter;
			storeLocal.GetIterFirst(out iter);
			int quant = 0;
			int numRadiosInvalidId = 0;
			do
			{
				quant++;
				ri = (RadioInfo)storeLocal.GetValue(iter, RADIO_POSITION);
				if(ri != null) 
				{
					if(ri.ID > 0) 
					{
						if(rc.DuplicatedRadio(ri)) 
						{
							dup = true;
							break;
						}
					}
					else 
					{
						numRadiosInvalidId++;						
					}
				}
			} 
			while(storeLocal.IterNext(ref iter));
			if(numRadiosInvalidId == quant) 
			{
				this.labelErrorMainScreen.LabelProp = "<span foreground='red'>[All Radios with invalid ID found]</span>";
				this.labelErrorMainScreen.Visible = true;
				this.ShowError = new ErrorDelegate(this.SameIDError);
			}
			return dup;
		}

		/*This method changes the entries infos to the one clicked on the iconview*/
		protected virtual void OnIconviewRadiosSelectionChanged (object sender, System.EventArgs e)
		{
			RadioInfo r = rc.GetSelectedRadio((IconView)sender);
			if(r != null) 
			{
				FillEntries(r, entryRadioID, entryNetID, entryGrpNetID, entryRadioName, entryCaiIP, entryNetIP, entryService, entryRadioType); 
				if(r.ID != 0)
				{
					bool invalid = r.Type == RadioType.UNKNOWN;
					bool hasRoute = route.RouteAddedForRadio(r);
					UpdateButtonAddRoute(hasRoute);
					if(invalid) 
					{
						this.buttonUpdateValues.Sensitive = false;
						this.buttonAddRoute.Sensitive = false;
						this.buttonEditRoute.Sensitive = false;
					}
					else 
					{
						this.OnEntryNetIDChanged(sender, e);
					}
					this.eventboxID.Visible = false;
				}
				else 
				{
					buttonUpdateValues.Sensitive = false;
					buttonAddRoute.Sensitive = false;
					buttonEditRoute.Sensitive = false;
					labelRouteAdded.Text = "No radio selected";
					this.eventboxID.Visible = true;				
				}
			}
			else 
			{
				ClearEntries(entryRadioID, entryNetID, entryGrpNetID, entryRadioName, entryCaiIP,
					entryNetIP, entryService, entryRadioType);
				this.eventboxID.Visible = false;
				labelRouteAdded.Text = "No radio selected";
			}
		}
		
		/*This method invokes when the user clicks NEXT on mainscreen2 - radio list*/
		protected virtual void OnButtonNextClicked (object sender, System.EventArgs e)
		{
			// Records the page before moving on, so a later search knows where the user came from.
			lastPage = notebookWizard.CurrentPage;
			notebookWizard.CurrentPage += 1;
		}
		#endregion
		
		#region EDIT VALUES
		/*This method filters only numbers and changes the content of the entries*/
		protected virtual void OnEntryNetIDChanged (object sender, System.EventArgs e)
		{
			entryNetID.Text = Util.IntOnly(entryNetID.Text);
			entryNetID.Text = Util.ValidNetID(entryNetID.Text);
			entryGrpNetID.Text = Util.IntOnly(entryGrpNetID.Text);
			entryGrpNetID.Text = Util.ValidPartialGrpNetID(entryGrpNetID.Text);
			buttonUpdateValues.Sensitive = !String.IsNullOrEmpty(entryNetID.Text) && !String.IsNullOrEmpty(entryGrpNetID.Text) && Util.ValidGrpNetID(entryGrpNetID.Text).Equals(entryGrpNetID.Text);
			buttonAddRoute.Sensitive = buttonUpdateValues.Sensitive;
			buttonEditRoute.Sensitive = buttonUpdateValues.Sensitive;
		}
		
		/*This method invokes the add radio dialog for mainscreen2 - Enter Radio Info*/
		protected virtual void OnButtonUpdateValuesClicked (object sender, System.EventArgs e)
		{
			RadioInfo r = rc.GetSelectedRadio(iconviewRadios);
			if(r != null) 
			{
				string id = String.Empty, netID = entryNetID.Text, grpNetID = entryGrpNetID.Text, name = String.Empty;
				Application.Invoke( delegate 
				{
					AddRadioDlg addRadioDlg = new AddRadioDlg(false, r.ID.ToString(), netID, grpNetID, r.DeviceName);
					ResponseType resDlg = (ResponseType)addRadioDlg.Run();
					try
					{
						if(resDlg == ResponseType.Ok) 
						{
							addRadioDlg.GetRadioInfo(out id, out netID, out grpNetID, out name);
							//We need to check if it will cause a duplicating
							if((id.Equals(r.ID.ToString()) && netID.Equals(r.CaiNetworkID.ToString())) || !rc.RadioExists(id, netID))
							{ 
								if(rcRemote.RadioAlreadyExists(id, netID))
								{
									rcRemote.RemoveRadio(id, netID, true);
								}
								rc.UpdateRadioData(ref r, r.ID, Convert.ToByte(netID), Convert.ToByte(grpNetID), r.DeviceName);
								// The CAI IP entry is refreshed because it depends on the updated
								// network values.
								this.entryCaiIP.Text = r.CaiIPAddress != null ? r.CaiIPAddress.ToString() : String.Empty;
								if(r.RouteAdded) 
								{
									// A nonzero result from UpdateRoutes means the route update
									// failed, so Next is disabled and the radio is marked as
									// having no route.
									int resRoute = route.UpdateRoutes(r, Convert.ToByte(netID), Convert.ToByte(grpNetID));			
									if(resRoute != 0) 
									{
										Message.ShowMessage(MessageType.Error,"Update Values", ButtonsType.Close, "Error updating route for this radio! Please check your route table in your system.");
										this.buttonNext.Sensitive = false;
										r.RouteAdded = false;
									}
									else 
									{
										r.RouteAdded = true;
										Message.ShowMessage(MessageType.Info, "Update Values", ButtonsType.Close, "The route was also updated sucessfuly.");
										this.buttonNext.Sensitive = true;
										r.RouteAdded = true;
									}
								}
								iconviewRadios.UnselectAll();
							}
							else
							{
								Message.ShowMessage(MessageType.Error, "Config Advisor", ButtonsType.Close, Resources.MSG_SAME_RADIO);	
							}
						}
					}
					catch(OverflowException)
					{
						Message.ShowMessage(MessageType.Error,"Update Values", ButtonsType.Close, Resources.MSG_UPDATE_VALUES);
					}
					addRadioDlg.Destroy();
				} );
			}
		}

		/*This method invokes the AddRouteDlg and manages the returning value*/
		protected virtual void OnButtonAddRouteClicked (object sender, System.EventArgs e)
		{
			RadioInfo r = rc.GetSelectedRadio(iconviewRadios);
			if(r != null) 
			{
				Application.Invoke(delegate
				{
					AddRouteDlg addRouteDlg = new AddRouteDlg(r);
					ResponseType resDlg = (ResponseType)addRouteDlg.Run();
					if(resDlg == ResponseType.Ok) 
					{
						this.RefreshIconRouteLocalRadios();
						Message.ShowMessage(MessageType.Info, "Add route", ButtonsType.Close, "The route was added sucessfuly.");
						this.buttonNext.Sensitive = true;
					}
					addRouteDlg.Destroy();
					iconviewRadios.UnselectAll();
	
				});
			}
		}
		#endregion

		#region ROUTE SCREEN DEALERS
		/*This method invokes the IconSelectionChanged for the local radios (v1)*/
		protected virtual void OnIconviewRadios1SelectionChanged (object sender, System.EventArgs e) 
		{
			// Selecting in one view clears the other, so only one selected radio drives the shared
			// page-3 entries and buttons.
			this.iconviewRemoteRadios.UnselectAll();
			this.IconViewSelectionChanged(this.rc, (IconView)sender);
		}
		
		/*This method invokes the IconSelectionChanged for the remote radios*/
		protected virtual void OnIconviewRemoteRadiosSelectionChanged (object sender, System.EventArgs e)
		{
			this.iconviewRadios1.UnselectAll();
			this.IconViewSelectionChanged(this.rcRemote, (IconView)sender);
		}
		
		
		/*This method is called when one radio in the iconview is selected, and it fills the entries with 
		 * the radio information*/
		private void IconViewSelectionChanged(RadioController rControl, IconView view) 
		{
			RadioInfo r = rControl.GetSelectedRadio(view);
			this.entryRadioName1.Sensitive = false;
			if(r != null) 
			{
				FillEntries(r, entryRadioID1, entryNetID1, entryGrpNetID1, entryRadioName1, entryCaiIP1, entryNetIP1, entryService1, entryRadioType1); 
				if(r.ID != 0)
				{
					bool remote = (r.Type == RadioType.UNKNOWN);
					bool hasRoute = r.RouteAdded;
					this.buttonPing.Sensitive = !remote;
					this.buttonPingRemote.Sensitive = remote;
					this.buttonMessage.Sensitive = remote ? false : hasRoute;                    
					this.buttonGrpMessage.Sensitive = remote? false : hasRoute;
					this.buttonUpdateValues1.Sensitive = remote;
					this.buttonUpdateValues1.Visible = remote;
                    this.buttonDelRadio.Sensitive = remote;
                    eventboxID2.Visible = false;
				}
				else 
				{
					this.buttonNext.Sensitive = false;
                    buttonUpdateValues.Sensitive = false;
                    buttonAddRoute.Sensitive = false;
                    buttonEditRoute.Sensitive = false;
                    eventboxID2.Visible = true;
                    this.buttonMessage.Sensitive = false;                    
                    this.buttonGrpMessage.Sensitive = false;
                    this.buttonPing.Sensitive = false;
                    this.buttonPingRemote.Sensitive = false;
				}
			}
			else 
			{
				ClearEntries(entryRadioID1, entryNetID1, entryGrpNetID1, entryRadioName1, entryCaiIP1,
					entryNetIP1, entryService1, entryRadioType1);
				this.buttonDelRadio.Sensitive = false;
                this.buttonPing.Sensitive = false;
                this.buttonPingRemote.Sensitive = false;
                this.buttonMessage.Sensitive = false;                    
                this.buttonGrpMessage.Sensitive = false;
                this.eventboxID2.Visible = false;
			}
			
		}
		
		/*This method clears all entries*/
		private void ClearEntries(Entry radioID, Entry netID, Entry grpNetID, Entry radioName, Entry caiIP, 
			Entry netIP, Entry service, Entry radioType)
		{
			radioID.Text = String.Empty;
			netID.Text = String.Empty;
			grpNetID.Text = String.Empty;
			radioName.Text = String.Empty;
			caiIP.Text = String.Empty;
			netIP.Text = String.Empty;
			service.Text = String.Empty;
			radioType.Text = String.Empty;
		}
		
		/*This method fills the entries with the radio information*/
		private void FillEntries(RadioInfo r, Entry radioID, Entry netID, Entry grpNetID, Entry radioName, 
			Entry caiIP, Entry netIP, Entry service, Entry radioType)
		{
			// A null radio leaves every entry unchanged. A RadioType outside the four listed cases
			// leaves the type entry unchanged.
			bool hasNoRadio = (r == null);
			if(!hasNoRadio) 
			{
				radioID.Text = r.ID.ToString();
				netID.Text = r.CaiNetworkID.ToString();
				grpNetID.Text = r.CaiGroupNetworkID.ToString();
				switch(r.Type) 
				{
					case RadioType.UNKNOWN:
						radioType.Text = RadioType.UNKNOWN.ToString();
						break;
					case RadioType.PORTABLE:
						radioType.Text = RadioType.PORTABLE.ToString();
						break;
					case RadioType.MOBILE:
						radioType.Text = RadioType.MOBILE.ToString();
						break;
					case RadioType.REPEATER:
						radioType.Text = RadioType.REPEATER.ToString();
						break;
				}
				radioName.Text = r.DeviceName;
				caiIP.Text =  r.CaiIPAddress != null ? r.CaiIPAddress.ToString() : String.Empty;
				netIP.Text = r.LocalIPAddress != null ? r.LocalIPAddress.ToString() : String.Empty;
				service.Text = r.Service;
			}
        }           
		#endregion

		#region Radio Info v1
		/*This method filters only number for Radio ID, Network ID and Group Network ID*/
        protected virtual void OnEntryRadioID1Changed (object sender, System.EventArgs e)
        {
            entryRadioID1.Text = Util.IntOnly(entryRadioID1.Text);
			entryRadioID1.Text = Util.ValidID(entryRadioID1.Text);
            entryNetID1.Text = Util.IntOnly(entryNetID1.Text);
			entryNetID1.Text = Util.ValidNetID(entryNetID1.Text);
            entryGrpNetID1.Text = Util.IntOnly(entryGrpNetID1.Text);
			entryGrpNetID1.Text = Util.ValidPartialGrpNetID(entryGrpNetID1.Text);
            buttonUpdateValues1.Sensitive = !String.IsNullOrEmpty(entryRadioID1.Text) && !String.IsNullOrEmpty(entryNetID1.Text) && !String.IsNullOrEmpty(entryGrpNetID1.Text) && !String.IsNullOrEmpty(entryRadioName1.Text) && Util.ValidGrpNetID(entryGrpNetID1.Text).Equals(entryGrpNetID1.Text);
        }

		/*This method updates the remote radio info*/
        protected virtual void OnButtonUpdateValues1Clicked (object sender, System.EventArgs e)
        {
            RadioInfo r = rcRemote.GetSelectedRadio(iconviewRemoteRadios);
            if(r != null) 
            {
                if(r.Type == RadioType.UNKNOWN)
                {
					string strID = String.Empty, strNetID = String.Empty, strGrpNetID = String.Empty, deviceName=String.Empty;
					Application.Invoke( delegate
					{
						AddRadioDlg addRadioDlg = new AddRadioDlg(true, r.ID.ToString(),  r.CaiNetworkID.ToString(), r.CaiGroupNetworkID.ToString(), r.DeviceName);
						ResponseType resDlg = (ResponseType)addRadioDlg.Run();
						try
						{
							if(resDlg == ResponseType.Ok) 
							{				
								addRadioDlg.GetRadioInfo(out strID, out strNetID, out strGrpNetID, out deviceName); 
								int id = Convert.ToInt32(strID); 
								byte netID = Convert.ToByte(strNetID), grpNetID = Convert.ToByte(strGrpNetID); 
								string name = deviceName;
								if((!name.Equals(r.DeviceName) && (rcRemote.RadioNameExists(name) || rc.RadioNameExists(name)))) 
								{
									Message.ShowMessage(MessageType.Error, "Config Advisor", ButtonsType.Close, "There is a radio with this name already. Please try another name.");
								}
								else if((id != r.ID || netID != r.CaiNetworkID || grpNetID != r.CaiGroupNetworkID) && (rcRemote.RadioExists(Convert.ToString(id), netID.ToString()) || rc.RadioExists(Convert.ToString(id), netID.ToString())))
								{
									Message.ShowMessage(MessageType.Error, "Config Advisor", ButtonsType.Close, Resources.MSG_SAME_RADIO);	
								}
								else
								{
									rcRemote.UpdateRadioInView(ref r, id, netID, grpNetID, NAME_POSITION);
									this.entryCaiIP1.Text = r.CaiIPAddress != null ? r.CaiIPAddress.ToString() : String.Empty;
									iconviewRemoteRadios.UnselectAll();
								}
							}
						}
						catch(OverflowException)
						{
							Message.ShowMessage(MessageType.Error,"Update Values", ButtonsType.Close, Resources.MSG_UPDATE_VALUES);
						}
						addRadioDlg.Destroy();
					} );
				}
            }
        }
		#endregion
		
		#region Ping
		/*This method pings the radio*/
        protected virtual void OnButtonPingClicked (object sender, System.EventArgs e)
        {
			RadioInfo r1;
			RadioInfo r2;
			// RadiosToPing sets r2 to the radio that sends the ping. When it equals the selected
			// radio, that radio has its own route and gets LOCAL_ROUTE; otherwise another routed
			// local radio sends and the type is LOCAL_NO_ROUTE.
			ResultRadiosToPing res = this.RadiosToPing(out r1, out r2, rc, iconviewRadios1);
            if(r2 != null) 
            {
				if(r2.ID == r1.ID) 
				{
					this.PingClicked(r1, r2, PingType.LOCAL_ROUTE);
				}
				else 
				{
					this.PingClicked(r1, r2, PingType.LOCAL_NO_ROUTE);
				}
            }
			else 
			{
				// With a NO_RADIOS result neither branch runs, so the label and ShowError keep
				// their previous values while being made visible.
				if(res == ResultRadiosToPing.ROUTE_LOST)
				{
					labelErrorEndScreen.LabelProp = "<span foreground='red'>[Route was lost]</span>";
					this.ShowError = new ErrorDelegate(this.RouteLostError);
				}
				else if(res == ResultRadiosToPing.DIFFERENT_NETS)
				{
					labelErrorEndScreen.LabelProp = "<span foreground='red'>[Impossible to ping]</span>";
					this.ShowError = new ErrorDelegate(this.ImpossiblePingError);
				}
				this.labelErrorEndScreen.Visible = true;
				this.eventboxErrorEndScreen.Visible = this.labelErrorEndScreen.Visible;
				this.imageErrorEndScreen.Visible = this.labelErrorEndScreen.Visible;
			}
        }
		
		/*This method gets the remote radio selected and a valid route radio that pings it*/
        protected virtual void OnButtonPingRemoteClicked (object sender, System.EventArgs e)
        {
			RadioInfo r1;
			RadioInfo r2;
			// For a remote radio, the sender is always a routed local radio on the same masked CAI
			// network, found by RadiosToPing.
			ResultRadiosToPing res = this.RadiosToPing(out r1, out r2, rcRemote, iconviewRemoteRadios);
            if(r2 != null) 
            {
            	this.PingClicked(r1, r2, PingType.REMOTE);
            }
			else 
			{
				if(res == ResultRadiosToPing.ROUTE_LOST)
				{
					labelErrorEndScreen.LabelProp = "<span foreground='red'>[Route was lost]</span>";
					this.ShowError = new ErrorDelegate(this.RouteLostError);
				}
				else if(res == ResultRadiosToPing.DIFFERENT_NETS)
				{
					labelErrorEndScreen.LabelProp = "<span foreground='red'>[Impossible to ping]</span>";
					this.ShowError = new ErrorDelegate(this.ImpossiblePingError);
				}
				this.labelErrorEndScreen.Visible = true;
				this.eventboxErrorEndScreen.Visible = this.labelErrorEndScreen.Visible;
				this.imageErrorEndScreen.Visible = this.labelErrorEndScreen.Visible;
			}
			
        }
		
		/*This method checks if the select radio has route, and look for a local radio that also has route,
		 * in the same CAI Network, in order to be able to ping a local radio or a remote radio*/
		private ResultRadiosToPing RadiosToPing(out RadioInfo r1, out RadioInfo r2, RadioController rControl, IconView view)
		{
			ResultRadiosToPing res = ResultRadiosToPing.NO_RADIOS;
			RadioInfo r = rControl.GetSelectedRadio(view);
			RadioInfo r0 = null;
			if(r != null) 
			{
				if(route.RouteAddedForRadio(r)) 
				{
					r0 = r;
				}
				else 
				{
					List<RadioInfo> radiosWithRoute = route.LocalRadiosWithRoutes(storeLocal, RADIO_POSITION);
					if(radiosWithRoute.Count == 0)
					{
						res = ResultRadiosToPing.ROUTE_LOST;
					}
					else 
					{
						res = ResultRadiosToPing.DIFFERENT_NETS;
					}
					// The loop does not stop at a match, so when several radios qualify, the last
					// one in the list becomes the partner.
					for(int i = 0; i<radiosWithRoute.Count; i++) 
					{
						int mask = route.GetMaskForRadio(radiosWithRoute[i]);
						// A mask of 0 is skipped. Otherwise both CAI addresses are turned into
						// integers and compared under the mask; for example, a mask that keeps the
						// first three octets matches addresses that differ only in the last octet.
						if(mask != 0) 
						{
							int val1 = Garlevik.Util.IPInNumber(r.CaiIPAddress.ToString());
							int val2 = Garlevik.Util.IPInNumber(radiosWithRoute[i].CaiIPAddress.ToString());
							if((val1 & mask) == (val2 & mask))
							{
								if(!r.DeviceName.Equals(radiosWithRoute[i].DeviceName)) 
								{
									r0 = radiosWithRoute[i];
									res = ResultRadiosToPing.SUCCESS;
								}
							}
						}
					}
				}
			}
			r1 = r;
			r2 = r0; 
			return res;
		}
		
		/*This method shows a ping dialog*/
        private void PingClicked(RadioInfo r, RadioInfo rLocal, PingType pingType)
        {
        	this.labelErrorEndScreen.Visible = false;
			this.eventboxErrorEndScreen.Visible = this.labelErrorEndScreen.Visible;
			this.imageErrorEndScreen.Visible = this.labelErrorEndScreen.Visible;
			string ipIPSender = rLocal.PeripheralIPAddress != null ? rLocal.PeripheralIPAddress.ToString() : String.Empty;
			string ipLocal = rLocal.LocalIPAddress != null ? rLocal.LocalIPAddress.ToString() : String.Empty;
			string caiIPRadio1 = rLocal.CaiIPAddress != null ? rLocal.CaiIPAddress.ToString() : String.Empty;
			string caiIPRadio2 = r.CaiIPAddress != null ? r.CaiIPAddress.ToString() : String.Empty;
			string caiIPSender = Util.IncreaseNetNumber(caiIPRadio1);
			string caiIPReceiver = Util.IncreaseNetNumber(caiIPRadio2);
			Gtk.Application.Invoke(delegate
			{
				PingDlg pingDlg = new PingDlg(ipIPSender, ipLocal, caiIPRadio1, caiIPRadio2, caiIPSender, caiIPReceiver, pingType);
				pingDlg.Run();
				pingDlg.Destroy();					
			});            	
        }
        #endregion

        #region Message
		/*This method invokes the message dialog in order to send individual messages to any radio*/
        protected virtual void OnButtonMessageClicked (object sender, System.EventArgs e)
        {
            Application.Invoke( delegate 
            {
				// Opens a modal window tied to this one, passing both stores; the last argument
				// false selects an individual message.
				MessageWindow msg = new MessageWindow(rc.GetSelectedRadio(iconviewRadios1), storeLocal, storeRemote, false); //false= no group call
				msg.Title = "Message";
				msg.Modal = true;
				msg.TransientFor = this;
				msg.ShowAll();
                
            } );
        }
		
		/*This method invokes the message dialog in order to send group messages to any radio*/
        protected virtual void OnButtonGrpMessageClicked (object sender, System.EventArgs e)
        {
            Application.Invoke( delegate 
            {
                // Same window as the individual message, but with the group flag set to true.
                MessageWindow msg = new MessageWindow(rc.GetSelectedRadio(iconviewRadios1),storeLocal, storeRemote, true);//true= group call
				msg.Title = "Group Message";
				msg.Modal = true;
				msg.TransientFor = this;
				msg.ShowAll();
                
            } );
        }
        #endregion

		#region Add/Del remote radios
		/*This method removes a remote radio*/
        protected virtual void OnButtonDelRadioClicked (object sender, System.EventArgs e)
        {
            // Asks for confirmation, then removes the row at the first selected path of the remote
            // view.
            ResponseType resp = Message.ShowMessage(MessageType.Question, "Del radio", ButtonsType.OkCancel, Resources.MSG_DEL_RADIO);
            if(resp == ResponseType.Ok) 
            {
                RadioInfo ri = rc.GetSelectedRadio(this.iconviewRemoteRadios);
                if(ri != null) 
                {
                    TreeIter iter;
                    storeRemote.GetIter(out iter, this.iconviewRemoteRadios.SelectedItems[0]);
                    this.storeRemote.Remove(ref iter);
                    this.iconviewRadios1.UnselectAll();
                }
            }
        }
		
		/*This method invokes the add radio dialog*/
        protected virtual void OnButtonAddRadioClicked (object sender, System.EventArgs e)
        {
        	Application.Invoke(delegate
			{
				// The dialog receives the running counter. The name and the ID and network pair
				// are each checked against both controllers, and the counter increments only when
				// the radio is actually added.
				AddRadioDlg addRadioDlg = new AddRadioDlg(this.numManualRadios);
				ResponseType resDlg = (ResponseType)addRadioDlg.Run();
				string id = String.Empty, netID = String.Empty, grpNetID = String.Empty, name = String.Empty;
				if(resDlg == ResponseType.Ok) 
				{
					addRadioDlg.GetRadioInfo(out id, out netID, out grpNetID, out name);
					if(rcRemote.RadioNameExists(name) || rc.RadioNameExists(name))
					{
						Message.ShowMessage(MessageType.Error, "Config Advisor", ButtonsType.Close, "There is a radio with this name already. Please try another name.");
					}
					else if(rcRemote.RadioExists(id, netID) || rc.RadioExists(id, netID))
					{
						Message.ShowMessage(MessageType.Error, "Config Advisor", ButtonsType.Close, Resources.MSG_SAME_RADIO);
					}
					else
					{
						this.numManualRadios++;
						this.AddRadio(id, netID, grpNetID, name);
						iconviewRadios1.UnselectAll();
					}
				}
				addRadioDlg.Destroy();

			});
        }
		
		/*This method adds a radio to the store*/
        private void AddRadio(string id, string netID, string grpNetID, string name) 
        {
        	Gdk.Pixbuf icon = Resources.LoadIcon(Resources.IMG_PORTABLE_RADIO);
            try
            {
                int idInt = Convert.ToInt32(id);
                byte netIDInt = Convert.ToByte(netID);
                byte grpNetIDInt = Convert.ToByte(grpNetID);
                
                RadioInfo ri = rc.NewRadio(idInt, netIDInt, grpNetIDInt, name);
                this.storeRemote.AppendValues(ri.DeviceName, ri,icon);
            }
            catch(OverflowException)
            {
				Gtk.Application.Invoke( delegate {
              		Message.ShowMessage(MessageType.Error,"Update Values", ButtonsType.Close, Resources.MSG_UPDATE_VALUES);
				} );
			}
		}
		#endregion
		
		#region PORT SCAN
		/*This method refreshes the local radios*/

		protected virtual void OnButtonRefreshClicked (object sender, System.EventArgs e)
		{
			// After confirmation, records the current page and jumps to page 1. The switch handler
			// then starts a search, and its thread uses lastPage to return here.
			ResponseType res = Message.ShowMessage(MessageType.Info, "Config Advisor", ButtonsType.YesNo,
			                       Resources.MSG_REFRESH_ADVISOR);
			if(res == ResponseType.Yes) 
			{
				this.lastPage = notebookWizard.CurrentPage;
                this.notebookWizard.CurrentPage = 1;  
			}
		}
		
		/*This method looks for two radios in the same CAI Network and opens the port connect dialog for them*/
		protected virtual void OnButtonPortScanClicked (object sender, System.EventArgs e)
		{
			List<RadioInfo> radios = rc.GetNRadios(iconviewRadios1);
			if(radios.Count >= 2) 
			{
				bool stopped = false;
				string host1=String.Empty, host2=String.Empty, caiIPRadio1=String.Empty, caiIPRadio2=String.Empty, caiIPReceiver1=String.Empty, caiIPReceiver2=String.Empty;
				foreach(RadioInfo ri in radios) 
				{
					if(stopped)
					{
						break;
					}
					foreach(RadioInfo ri2 in radios) 
					{
						if(!(ri.ID == ri2.ID)) 
						{
							if(ri.CaiNetworkID == ri2.CaiNetworkID) 
							{
								host1 = ri2.LocalIPAddress != null ? ri2.LocalIPAddress.ToString() : String.Empty;
								host2 = ri.LocalIPAddress != null ? ri.LocalIPAddress.ToString() : String.Empty;
								caiIPRadio1 = ri2.CaiIPAddress != null ? ri2.CaiIPAddress.ToString() : String.Empty;
								caiIPReceiver1 = Util.IncreaseNetNumber(caiIPRadio1);
								caiIPRadio2 = ri.CaiIPAddress != null ? ri.CaiIPAddress.ToString() : String.Empty;
								caiIPReceiver2 = Util.IncreaseNetNumber(caiIPRadio2);
								stopped = true;
								break;
							}
						}
					}
				}
		        if(!stopped) 
				{
					Application.Invoke ( delegate 
			        {
						Message.ShowMessage(MessageType.Error, "Config Advisor", ButtonsType.Ok, Resources.MSG_PORT_CONNECT_NO_RADIOS);
			        } );
				}
				else 
				{
					Gtk.Application.Invoke(delegate
					{
						PortScanDlg portScanDlg = new PortScanDlg(host1, host2, caiIPRadio1, caiIPRadio2, caiIPReceiver1, caiIPReceiver2);
						portScanDlg.Run();
						portScanDlg.Destroy();					
					});
				}
            }
		}
		#endregion
		
		/*This method closes the application*/
		protected virtual void OnButtonCloseApplicationClicked (object sender, System.EventArgs e)
		{
			// Quits the Gtk main loop.
			Application.Quit();
		}

		/// <summary>
		/// Search moves to page 1, which starts the search. Loading a file reads it first, then
		/// binds all three views and skips the search by adding 2 to the page. If loading throws,
		/// the wizard stays put and shows the malformed-file error. lastPage is written only after
		/// the file loads.
		/// </summary>
		protected virtual void OnButtonNext1Clicked (object sender, System.EventArgs e)
		{
			if(radiobuttonSearch.Active) 
            {
                lastPage = notebookWizard.CurrentPage;
                notebookWizard.CurrentPage +=1;
            }
            else if(radiobuttonLoadConfig.Active) 
            {
                try 
                {
                    LoadFromFile(this.buttonLoadConfig.Filename);
                    lastPage = notebookWizard.CurrentPage;
                    SetIconView(iconviewRadios, storeLocal);
                    iconviewRadios.UnselectAll();
                    SetIconView(iconviewRadios1, storeLocal);
                    iconviewRadios1.UnselectAll();
                    SetIconView(iconviewRemoteRadios, storeRemote);
                    iconviewRemoteRadios.UnselectAll();
                    this.labelErrorMainScreen.Visible = false;
                    notebookWizard.CurrentPage += 2;
                }
                catch(Exception) 
                {
                    this.labelErrorMainScreen.LabelProp = "<span foreground='red'>[Error opening config file]</span>";
                    this.labelErrorMainScreen.Visible = true;
                    this.ShowError = new ErrorDelegate(this.MalformedConfigFileError);                    
                }
				this.eventboxErrorMainScreen.Visible = this.labelErrorMainScreen.Visible;
				this.imageErrorMainScreen.Visible = this.labelErrorMainScreen.Visible;
            }
		}
		
		/// <summary>
		/// After confirmation, records the page and steps back one page.
		/// </summary>
		protected virtual void OnButton8Clicked (object sender, System.EventArgs e)
		{
			ResponseType res = Message.ShowMessage(MessageType.Info, "Config Advisor", ButtonsType.YesNo,
			                       Resources.MSG_REFRESH_ADVISOR);
			if(res == ResponseType.Yes) 
			{
				this.lastPage = notebookWizard.CurrentPage;
                this.notebookWizard.CurrentPage-=1;
			}
		}

		/// <summary>
		/// Shows exactly one of the add and edit route buttons, according to whether a route
		/// exists.
		/// </summary>
		private void UpdateButtonAddRoute(bool routeAlreadyAdded) 
		{
			if(routeAlreadyAdded) 
			{
				labelRouteAdded.Text = "Route added";
				buttonAddRoute.Visible = false;
				buttonEditRoute.Visible = true;
			}
			else 
			{
				labelRouteAdded.Text = "No route added";
				buttonAddRoute.Visible = true;
				buttonEditRoute.Visible = false;
			}
		}

		protected virtual void OnButtonStartOver1Clicked (object sender, System.EventArgs e)
		{
			// Steps back one page.
			notebookWizard.CurrentPage--;
		}

		protected virtual void OnButtonStartOverClicked (object sender, System.EventArgs e)
		{
            // Returns to the first page of the wizard.
            notebookWizard.CurrentPage = 0;
		}

		/*This method refreshes the icon view for local radios, adding the icon route based
		 * on the radios that has routes associated*/
		private void RefreshIconRouteLocalRadios() 
		{
			RadioInfo r;
			TreeIter iter;
			ListStore store = (ListStore)iconviewRadios.Model;
			
			store.GetIterFirst(out iter);
			do 
			{
				r = (RadioInfo)store.GetValue(iter, RADIO_POSITION);
				if(r != null) 
				{
					Gdk.Pixbuf icon = null;
					bool hasRoute = route.RouteAddedForRadio(r);
					if(hasRoute) 
					{
						if(r.Type == RadioType.PORTABLE) 
						{
							icon = Resources.LoadIcon(Resources.IMG_RADIO_PORTABLE_ROUTE);							
						}
						else 
						{
							icon = Resources.LoadIcon(Resources.IMG_MOBILE_ROUTE);
						}
						r.RouteAdded = true;
						rc.UpdateRadioInView(r, icon, NAME_POSITION, ICON_POSITION);
					}
					else                     
					{
						if(r.Type == RadioType.PORTABLE) 
						{
							icon = Resources.LoadIcon(Resources.IMG_PORTABLE_RADIO);							
						}
						else 
						{
							icon = Resources.LoadIcon(Resources.IMG_MOBILE_RADIO);
						}
						r.RouteAdded = false;
						rc.UpdateRadioInView(r, icon, NAME_POSITION, ICON_POSITION);
					}
				}
			} 
			while(store.IterNext(ref iter));					
		}

		protected virtual void OnEventbox1EnterNotifyEvent (object o, Gtk.EnterNotifyEventArgs args)
		{
			// Shows a hand cursor while the pointer is over the box, marking it as clickable.
			this.GdkWindow.Cursor = new Gdk.Cursor (Gdk.CursorType.Hand1);
		}
		
		protected virtual void OnEventbox1LeaveNotifyEvent (object o, Gtk.LeaveNotifyEventArgs args)
		{
			this.GdkWindow.Cursor = new Gdk.Cursor (Gdk.CursorType.Arrow);
		}
		
		protected virtual void OnEventbox1ButtonPressEvent (object o, Gtk.ButtonPressEventArgs args)
		{
			// A click opens the invalid-ID explanation.
			this.SameIDError();
		}
		
		/// <summary>
		/// The file is read before either store is cleared, so a read failure throws with both
		/// stores unchanged. Portable and mobile radios go to the local store, with the route icon
		/// taken from the saved RouteAdded flag. UNKNOWN radios go to the remote store. Any other
		/// type, such as REPEATER, is not shown.
		/// </summary>
		private void LoadFromFile(string filename) 
		{
			List<RadioInfo> radios = RadioController.ReadConfig(filename);
			this.storeLocal.Clear();
            this.storeRemote.Clear();
			foreach(RadioInfo r in radios) 
			{
				ListStore store = null;
				Gdk.Pixbuf icon = null;
				if(r.Type == RadioType.PORTABLE) 
				{
					store = storeLocal;
					if(r.RouteAdded) 
					{
						icon = Resources.LoadIcon(Resources.IMG_RADIO_PORTABLE_ROUTE);
					}
					else 
					{
						icon = Resources.LoadIcon(Resources.IMG_PORTABLE_RADIO);
					}
				}
				else if(r.Type == RadioType.MOBILE) 
				{
					store = storeLocal;
					if(r.RouteAdded) 
					{
						icon = Resources.LoadIcon(Resources.IMG_MOBILE_ROUTE);
					}
					else 
					{
						icon = Resources.LoadIcon(Resources.IMG_MOBILE_RADIO);
					}
				}
				else if(r.Type == RadioType.UNKNOWN) 
				{
					store = storeRemote;
					icon = Resources.LoadIcon(Resources.IMG_PORTABLE_RADIO);
				}
				
				//If store is not null, append value on the store
				if(store != null)
				{
					store.AppendValues(r.DeviceName, r, icon);
				}
			}
		}

		protected virtual void OnButtonSaveConfigClicked (object sender, System.EventArgs e)
		{
			// Saves both stores through RadioController.SaveConfig only when the user accepts. The
			// dialog is destroyed either way.
			FileChooserDialog filedialog = new FileChooserDialog ("Save a file...", this, FileChooserAction.Save,"Cancel", ResponseType.Cancel, "Save", ResponseType.Accept);
			if(filedialog.Run() == (int)ResponseType.Accept) 
			{
				RadioController.SaveConfig(filedialog.Filename, storeLocal, storeRemote);
				Message.ShowMessage(MessageType.Info, "Save", ButtonsType.Ok, Resources.MSG_SAVE_CONFIG);
			}
			filedialog.Destroy();                        
		}
		
		
		protected virtual void OnRadiobuttonLoadConfigToggled (object sender, System.EventArgs e)
		{
			// The file chooser is usable only in load mode, and the selection handler then decides
			// whether Next is enabled.
			this.buttonLoadConfig.Sensitive = this.radiobuttonLoadConfig.Active;
			this.OnButtonLoadConfigSelectionChanged(sender, e);
		}

		protected virtual void OnRadiobuttonSearchToggled (object sender, System.EventArgs e)
		{
			// Searching needs no input, so Next is always enabled in this mode.
			this.buttonNext1.Sensitive = true;
		}

		protected virtual void OnButtonLoadConfigSelectionChanged (object sender, System.EventArgs e)
		{
			// Next needs a chosen file. Any old error is hidden so it does not outlive the new
			// choice.
			this.buttonNext1.Sensitive = !String.IsNullOrEmpty(this.buttonLoadConfig.Filename);
			this.eventboxErrorMainScreen.Visible = false;
			this.labelErrorMainScreen.Visible = false;
			this.imageErrorMainScreen.Visible = false;
		}
		
		protected virtual void OnEventboxErrorMainScreenButtonPressEvent (object o, Gtk.ButtonPressEventArgs args)
		{
			// Runs whichever error dialog was stored when the current label was set.
			ShowError.Invoke();
		}

		/// <summary>
		/// Each error method below queues a WhatIsWrongDlg on the main loop, runs it modally and
		/// destroys it; they differ only in the text shown.
		/// </summary>
		private void ConnectionError() 
		{
			Gtk.Application.Invoke(
		                delegate {
			WhatIsWrongDlg dlg = new WhatIsWrongDlg("The application could not find any radio attached to the USB port.\nPlease make sure a radio is attached and turned on then try again.");
			dlg.Run();
			dlg.Destroy();       
				});    
		}
		/// <summary>
		/// Explains an invalid CAI radio ID; it opens from the clickable event box and from
		/// ShowError.
		/// </summary>
		private void SameIDError() 
		{
			Gtk.Application.Invoke(
		                delegate {
					WhatIsWrongDlg dlg = new WhatIsWrongDlg("This is an invalid value for CAI Radio ID. Please make sure the driver is properly installed and try the steps below: \n\n1. Turn off the radio.\n2. Unplug it.\n3. Turn it on.\n4. Plug it again.\n5. Click Refresh button or start over the wizard.\n\nIf these steps don't work, try restarting the application.");
					dlg.Run();
					dlg.Destroy();       
				});    
		}
		
		/// <summary>
		/// Shown for duplicated radio configurations.
		/// </summary>
		private void DuplicatedError() 
		{
			Gtk.Application.Invoke(
		                delegate {
			WhatIsWrongDlg dlg = new WhatIsWrongDlg("The application found two or more radios with same configuration." + Environment.NewLine + "Please fix the problem with Pritatro CPS application.");
			dlg.Run();
			dlg.Destroy();       
				});    
		}
        /// <summary>
        /// Lists the XML structure a valid configuration file must have.
        /// </summary>
        private void MalformedConfigFileError() 
        {
			Gtk.Application.Invoke(
		                delegate {
				WhatIsWrongDlg dlg = new WhatIsWrongDlg("The configuration file that was chosen is not valid.\nPlease make sure this file was generated by Config Advisor tool then try again.\n1. Check if the file starts with <?xml version=\"1.0\" encoding=\"utf-8\"?>\n2. Check if there is an array of radio info element like this: <ArrayOfRadioInfo xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\n3. Check if there is at least one radio info element inside the array of radio info (<RadioInfo>), with the following attributes PnpDeviceID, DeviceName, Service, DriverPath, InfName, LocalIPAddress, PeripheralIPAddress, CaiIPAddress, Type, RouteAdded, ID, CaiNetworkID, CaiGroupNetworkID.");
				dlg.Run();
				dlg.Destroy();       
				});    
        }
        /// <summary>
        /// Shown when no routed local radio remains for a ping or after a refresh.
        /// </summary>
        private void RouteLostError() 
        {
			Gtk.Application.Invoke(
		                delegate {
				WhatIsWrongDlg dlg = new WhatIsWrongDlg(Resources.MSG_RADIO_LOST_ROUTE);
				dlg.Run();
				dlg.Destroy();       
				});    
        }
        /// <summary>
        /// Shown when no routed radio shares a masked CAI network with the selected radio.
        /// </summary>
        private void ImpossiblePingError() 
        {
			Gtk.Application.Invoke(
		                delegate {
				WhatIsWrongDlg dlg = new WhatIsWrongDlg(Resources.MSG_IMPOSSIBLE_PING);
				dlg.Run();
				dlg.Destroy();       
				});    
        }

        /// <summary>
        /// Opens the ARS window with the radios from the second local view and the local
        /// controller. Show returns immediately, so chosen radios are handled later by
        /// getSelectedItems when the window raises OnCloseWindow.
        /// </summary>
        protected virtual void OnButtonARSClicked (object sender, System.EventArgs e)
        {
            List<RadioInfo> lr = this.rc.GetNRadios(iconviewRadios1);
            if(lr.Count > 0)
            {
                ArsWindow arsWindow = new ArsWindow(lr, this.rc);
                arsWindow.OnCloseWindow += getSelectedItems;
                arsWindow.Modal = true; 
                arsWindow.Show();
            }
            
        }

        /// <summary>
        /// Adds each radio from the ARS window only when neither controller already has its name or
        /// its ID and network pair. The same counter used for manual additions increments per radio
        /// added.
        /// </summary>
        void getSelectedItems(List<RadioInfo> radios) 
        {
            foreach(RadioInfo r in radios) 
            {
                if(!rcRemote.RadioNameExists(r.DeviceName) && !rc.RadioNameExists(r.DeviceName) && !rcRemote.RadioExists(r.ID.ToString(), r.CaiNetworkID.ToString()) && !rc.RadioExists(r.ID.ToString(), r.CaiNetworkID.ToString())) 
                {
                    this.numManualRadios++;
                    this.AddRadio(r.ID.ToString(), r.CaiNetworkID.ToString(), r.CaiGroupNetworkID.ToString(), r.DeviceName);
                    iconviewRadios1.UnselectAll();
                }
            }
        }

		#region Image Events
		
		protected virtual void OnImageAboutPage1EnterNotifyEvent (object o, Gtk.EnterNotifyEventArgs args)
		{
			// Hand cursor over the About image marks it as clickable.
			this.GdkWindow.Cursor = new Gdk.Cursor (Gdk.CursorType.Hand1);
		}

		protected virtual void OnImageAboutPage1LeaveNotifyEvent (object o, Gtk.LeaveNotifyEventArgs args)
		{
			this.GdkWindow.Cursor = new Gdk.Cursor (Gdk.CursorType.Arrow);
		}

		protected virtual void OnImageAboutPage1ButtonPressEvent (object o, Gtk.ButtonPressEventArgs args)
		{
			// Runs the About dialog modally on the main loop and destroys it afterwards.
			Gtk.Application.Invoke(delegate 
			{
				AboutDlg about = new AboutDlg();
				about.Run();
				about.Destroy();
			});
		}
		#endregion

	}
}
