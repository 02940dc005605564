using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Gtk;
using Gdk;
using Garlevik;

namespace ConfigAdvisor
{
	/**
	 * Stores all the methods related to the radios.
	 */
	public class RadioController
	{
		/**
		 * Aux constants
		 */
		private const int RADIO_POSITION = 1;
		/// <summary>
		/// Passed as n to GetNRadios to mean "every radio in the view".
		/// </summary>
		private const int ALL_RADIOS     = 0;
		
		/**
		 * Stores all the data of the radios
		 */
		private Gtk.ListStore store;
		/// <summary>
		/// Column that holds the RadioInfo. Rows whose value there is null are not radios and are
		/// skipped everywhere.
		/// </summary>
		private int storePosition;
		
		/**
		 * Initializes the attributes primarily.
		 * 
		 * @param store data structure which stores the radios
		 * @param storePosition position of the data structure that stores the radios
		 */
		public RadioController(Gtk.ListStore store, int storePosition)
		{
			this.store         = store;
			this.storePosition = storePosition;
		}
		
		/**
		 * Checks if a radio already exists.
		 * 
		 * @param radio object radio to check the existence
		 * @return true if the radio exists, false otherwise
		 */
		public bool RadioAlreadyExists(RadioInfo radio)
		{
			bool found = false;
			RadioInfo current;
			Gtk.TreeIter iter;
			
			store.GetIterFirst(out iter);
			
			do
			{
				// gets the connected radio in the list
				current = (RadioInfo) store.GetValue(iter, storePosition);
				
				// verifies a radio that has route association and if it has the same ids
				if ((current != null) && 
				    (current.ID == radio.ID) && 
				    (current.CaiNetworkID == radio.CaiNetworkID))
				{
					found = true;
					break;
				}
			} while(store.IterNext(ref iter)); // while has list
			
			return found;
		}
		
		/**
		 * Checks if a radio already exists.
		 * 
		 * @param id CAI ID to check the existence
		 * @param caiNetID CAI Network ID to check the existence
		 * @return True if the radio exists, false otherwise
		 */
		public bool RadioAlreadyExists(string id, string caiNetID)
		{
			// The strings are compared with ID.ToString() and CaiNetworkID.ToString(), so they
			// must be plain decimal, such as "7" and not "07".
			return (RadioExists(id, caiNetID));
			
		}
		
		/**
		 * Counts the number of radios in the view.
		 * 
		 * @param view view where it is displayed the radios
		 * @return total number of radios in the view
		 */
		public int NumRadiosInView(IconView view)
		{
			int count = 0;
			RadioInfo current;
			Gtk.TreeIter iter;
			
			ListStore list = (ListStore) view.Model;
			
			if (!list.GetIterFirst(out iter))
				return count;

			do
			{
				// gets the connected radios in the list
				current = (RadioInfo) list.GetValue(iter, storePosition);
				
				// verifies a radio that has route association
				if (current != null)
					count++;
			} while(list.IterNext(ref iter)); // while has list

			return count;
		}
		
		/**
		 * Gets all radios in the view.
		 * 
		 * @param view view where it is displayed the radios
		 * @return list of radios
		 */
		public List<RadioInfo> GetNRadios(IconView view)
		{
			return GetNRadios(ALL_RADIOS, view);
		}
		
		/**
		 * Gets a given number of radios in a specific view.
		 * 
		 * @param n number of radios
		 * @param view view where it is displayed the radios
		 * @return list of radios
		 */
		public List<RadioInfo> GetNRadios(int n, IconView view)
		{
			List<RadioInfo> radios = new List<RadioInfo>();
			RadioInfo r;
			Gtk.TreeIter iter;

			ListStore list = (ListStore) view.Model;
			
			list.GetIterFirst(out iter);
			
			// if it is necessary to get all radios of the view
			if (n == ALL_RADIOS)
				n = NumRadiosInView(view);
				
			// gets "n" radios	
			for (int i = 0; i < list.IterNChildren() && radios.Count < n; i++, list.IterNext(ref iter))
			{
				r = (RadioInfo) list.GetValue(iter, storePosition);
				
				// verifies a radio that has route association
				if (r != null)
					radios.Add(r);
			}
			
			return radios;
		}
		
		/**
		 * Gets the selected radio in the view.
		 * 
		 * @param view view where it is displayed the radios
		 * @return the selected radio or null if there is no selection
		 */
		public RadioInfo GetSelectedRadio(IconView view)
		{
			RadioInfo selectedRadio = null;
			Gtk.TreeIter iter;
			
			ListStore list = (ListStore) view.Model;
			
			if (view.SelectedItems.Length > 0) 
			{
				list.GetIter(out iter, view.SelectedItems[0]);
				selectedRadio = (RadioInfo) list.GetValue(iter, storePosition);
			}
			
			return selectedRadio;
		}
		
		/// <summary>
		/// The name argument is overwritten. DeviceName becomes "&lt;address&gt; / &lt;ID&gt;",
		/// using the CAI address for UNKNOWN radios and the local address for all others.
		/// </summary>
		public void UpdateRadioData(ref RadioInfo r, int id, byte netID, byte grpID, string name)
		{
			r.ID                 = id;
			r.CaiNetworkID       = netID;
			r.CaiGroupNetworkID  = grpID;
			name = (r.Type == RadioType.UNKNOWN) ? r.CaiIPAddress.ToString() : r.LocalIPAddress.ToString();
			r.DeviceName = name + " / " + r.ID;
		}
		
		/// <summary>
		/// The name argument is not used. DeviceName starts from the CaiIPAddress of a fresh
		/// RadioInfo.
		/// </summary>
		public RadioInfo NewRadio(int id, byte netID, byte grpNetID, string name)
		{
			RadioInfo newRadio = new RadioInfo();
			newRadio.ID = id;
			newRadio.CaiNetworkID = netID;
			newRadio.CaiGroupNetworkID = grpNetID;
			
			newRadio.DeviceName = newRadio.CaiIPAddress + " / " + newRadio.ID;
			
			// necessary
			newRadio.PnpDeviceID = string.Empty;
			newRadio.Service = string.Empty;
			newRadio.DriverPath = string.Empty;
			newRadio.InfName = string.Empty;
			
			// to make sure that the CAI IP Address will be shown
			newRadio.Type = RadioType.UNKNOWN;
			
			return newRadio;
		}
		
		/**
		 * Checks if a radio if it already exists.
		 * 
		 * @param name name to check in the radios network
		 * @return true if it exists, false otherwise
		 */
		public bool RadioNameExists(string name)
		{
			RadioInfo r = null;
			bool exists = false;
			Gtk.TreeIter iter;
			
			if (!store.GetIterFirst(out iter))
				return exists;
			
			do
			{
				// gets the connected radios in the list
				r = (RadioInfo) store.GetValue(iter, storePosition);
				
				// verifies a radio that has route association
				if (r != null)
				{

					if (name.ToLower().Equals(r.DeviceName.ToLower()))
					{
						exists = true;
						break;	
					}
											
				}
			} while(store.IterNext(ref iter)); // while has list
			
			return exists;
		}
		
		/**
		 * Removes a radio from the model.
		 * 
		 * @param id CAI ID to identify the radio to be removed
		 * @param netID CAI Network ID to identify the radio to be removed
		 * @param escape true makes the search stop after the first occurrence, false otherwise
		 */
		public void RemoveRadio(string id, string netID, bool escape)
		{
			Gtk.TreeIter iter;
			RadioInfo r = SearchRadio(id, netID, escape, out iter);
			
			//if radio was found, remove it
			if (r != null)
			{
				store.Remove(ref iter);
			}
		}
		
		/**
		 * Searches a radio in the model.
		 * 
		 * @param id CAI ID to find the radio
		 * @param netID CAI Network ID to find the radio
		 * @param escape true makes the search stop after the first occurrence, false otherwise 
		 * @return radio found or null if there is no radio with the ids given
		 */
		public RadioInfo SearchRadio(string id, string netID, bool escape)
		{
			Gtk.TreeIter not_used;
			int n = 0;
			return SearchRadio(id, netID, escape, out not_used, out n);
		}
		
		/**
		 * Searches a radio in the model.
		 * 
		 * @param id CAI ID to find the radio
		 * @param netID CAI Network ID to find the radio
		 * @param escape true makes the search stop after the first occurrence, false otherwise  
		 * @param iter where the radio is in the view
		 * @return radio found or null if there is no radio with the ids given
		 */
		public RadioInfo SearchRadio(string id, string netID, bool escape, out Gtk.TreeIter iter)
		{
			int n = 0;
			return SearchRadio(id, netID, escape, out iter, out n);
		}
		
		/**
		 * Returns the number of radios found.
		 * 
		 * @param id CAI ID to find the radio
		 * @param netID CAI Network ID to find the radio
		 * @param escape true makes the search stop after the first occurrence, false otherwise  
		 * @param n number of radios occurrences found
		 * @return radio found or null if there is no radio with the ids given 
		 */
		public RadioInfo SearchRadio(string id, string netID, bool escape, out int n)
		{
			Gtk.TreeIter not_used;
			return SearchRadio(id, netID, escape, out not_used, out n);
		}
		
		/**
		 * Searches a radio in the model.
		 * 
		 * @param id CAI ID to find the radio
		 * @param netID CAI Network ID to find the radio
		 * @param escape true makes the search stop after the first occurrence, false otherwise 
		 * @param iter where the radio is in the view
		 * @param n number of radios occurrences found
		 * @return radio found or null if there is no radio with the ids given
		 */
		private RadioInfo SearchRadio(string id, string netID, bool escape, out Gtk.TreeIter iter, out int n)
		{
			RadioInfo radio = null, match = null;
			bool found = false;
			Gtk.TreeIter matchIter = default(Gtk.TreeIter);
			iter = default(Gtk.TreeIter);

			n = 0;
			
			// an empty store has no radio to search
			if (!store.GetIterFirst(out iter))
				return null;
			
			do
			{
				// gets the connected radios in the list
				radio = (RadioInfo) store.GetValue(iter, storePosition);
				
				// verifies a radio that has route association
				if (radio != null)
				{
					/*
					 * Checks if the id and net id are the same
					 */
					if ((id.Equals(radio.ID.ToString())) && (netID.Equals(radio.CaiNetworkID.ToString())))
					{

						n++;
						 
						found = true;
						match = radio;
						matchIter = iter;
						
						// stop searching the store, radio found
						if (escape)
						{
							break;
						}
						
						
					}
										
				}
			} while(store.IterNext(ref iter)); // while has list
			
			// Replaces the iter left past the end by IterNext with the match position.
			iter = matchIter;
			return (found) ? match : null;
		}
		
		/**
		 * Checks if the radio exists in a given network.
		 * 
		 * @param id CAI ID to find the radio
		 * @param netID CAI Network ID to find the radio
		 * @return true if it exists, false otherwise
		 */
		public bool RadioExists(string id, string netID)
		{
			RadioInfo r = SearchRadio(id, netID, true);
			return (r != null);
		}
		
		/**
		 * Updates a radio in a view given a radio name.
		 * 
		 * @param r radio to have its values updated
		 * @param id CAI new ID
		 * @param netID CAI new Network ID
		 * @param grpID CAI new Group Network ID
		 * @param storePos position of the radio name in the store
		 */
		public void UpdateRadioInView(ref RadioInfo r, int id, byte netID, byte grpID, int storePos)
		{
			string name;
			Gtk.TreeIter iter;
			
			store.GetIterFirst(out iter);
			
			do
			{
				// gets the connected radios in the list
				name = (string) store.GetValue(iter, storePos);
				
				// verifies a radio that has route association
				if (name.Equals(r.DeviceName))
				{
					UpdateRadioData(ref r, id, netID, grpID, string.Empty);
					store.SetValue(iter, storePos, r.DeviceName);
					break;
				}
			} while(store.IterNext(ref iter)); // while has list
		}
		
		/// <summary>
		/// Only the first row whose name equals DeviceName gets the new image.
		/// </summary>
		public void UpdateRadioInView(RadioInfo r, Pixbuf newImg, int namePos, int imgPos)
		{
			string name;
			Gtk.TreeIter iter;
			
			store.GetIterFirst(out iter);
			
			do
			{
				// gets the connected radios in the list
				name = (string) store.GetValue(iter, namePos);
				
				// verifies a radio that has route association
				if (name.Equals(r.DeviceName))
				{
					store.SetValue(iter, imgPos, newImg);
					break;
				}
			} while(store.IterNext(ref iter)); // while has list
		}
		
		/// <summary>
		/// Reads column RADIO_POSITION from both stores instead of storePosition, writing local
		/// radios first and then remote ones. A null store is skipped. The file is overwritten, and
		/// an empty list is still written.
		/// </summary>
		public static void SaveConfig(string filename, Gtk.ListStore storeLocal, Gtk.ListStore storeRemote)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(List<RadioInfo>));
			
			RadioInfo r;
			Gtk.TreeIter iter;
			List<ListStore> stores = new List<ListStore>();
			List<RadioInfo> radios = new List<RadioInfo>();
			
			stores.Add(storeLocal);
			stores.Add(storeRemote);
			foreach (ListStore store in stores)
			{
				if (store != null && store.GetIterFirst(out iter))
				{
					do
					{
						// gets the connected radios in the list
						r = (RadioInfo) store.GetValue(iter, RADIO_POSITION);
						
						// verifies a radio that has route association
						if (r != null)
							radios.Add(r);		
					} while(store.IterNext(ref iter)); // while has list
				}
			}
			TextWriter writer = new StreamWriter(filename);
			try
			{
				serializer.Serialize(writer, radios);
			}
			finally
			{
				// Closes the file even if Serialize throws, which leaves a partly written file.
				writer.Close();
			}
		}
		
		/// <summary>
		/// A missing file gives an empty list. A file that is not a serialized list makes
		/// Deserialize throw.
		/// </summary>
		public static List<RadioInfo> ReadConfig(string filename)
		{
			List<RadioInfo> list = new List<RadioInfo>();
			
			XmlSerializer deserializer = new XmlSerializer(typeof(List<RadioInfo>));
			
			if (File.Exists(filename))
			{
				TextReader reader = new StreamReader(filename);
				XmlReaderSettings settings = new XmlReaderSettings();
				// A DOCTYPE makes the read throw, and with no resolver nothing outside the file is
				// loaded.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				XmlReader xmlReader = XmlReader.Create(reader, settings);
				try
				{
					list = (List<RadioInfo>) deserializer.Deserialize(xmlReader);
				}
				finally
				{
					xmlReader.Close();
					reader.Close();
				}
			}
			return list;
		}
		
		/// <summary>
		/// Counts every row with the same ID and network ID. If ri itself is in the store it counts
		/// once, so more than one match means another row shares its IDs.
		/// </summary>
		public bool DuplicatedRadio(RadioInfo ri)
		{
			int n = 0;	
			SearchRadio(ri.ID.ToString(), ri.CaiNetworkID.ToString(), false, out n);
			return (n > 1);
		}
		
		/// <summary>
		/// Appends to the caller's list without clearing it, so calling twice adds the IDs twice.
		/// </summary>
		public void RadioIDsInNetwork(byte netID, ref List<string> ids)
		{
			RadioInfo r = null;
			Gtk.TreeIter iter;
			
			store.GetIterFirst(out iter);
			
			do
			{
				// gets the connected radios in the list
				r = (RadioInfo) store.GetValue(iter, storePosition);
				
				// verifies a radio that has route association
				if (r != null)
				{

					if (r.CaiNetworkID == netID)
					{
						ids.Add(r.ID.ToString());	
					}
											
				}
			} while(store.IterNext(ref iter)); // while has list
		}
		
		/// <summary>
		/// Only the store is replaced. storePosition keeps its value, so the new store must use the
		/// same column layout.
		/// </summary>
		public void UpdateStore(Gtk.ListStore store)
		{
			this.store = store;
		}
		

	}
}
