using Gtk;

namespace ConfigAdvisor
{
	/**
	 * Aux class that works as a wrapper
	 */
	public class Message
	{
		/**
		 * Show a message dialog
		 * 
		 * @param messageType the type of message to show, see MessageType
		 * @param title the dialog's title
		 * @param type indicate the buttons in the dialog
		 * @param msg the contents that will be shown to the user
		 * @return response type of the click event
		 */
		public static ResponseType ShowMessage(MessageType messageType, string title, ButtonsType type, string msg)
		{
			// A null parent leaves the dialog without an owner window, so it is only centred on
			// the screen.
			return ShowMessage(null, messageType, title, type, msg);
		}
		
		/**
		 * Show a message dialog
		 * 
		 * @param parent the parent widget of the dialog
		 * @param messageType the type of message to show, see MessageType
		 * @param title the dialog's title
		 * @param type indicate the buttons in the dialog
		 * @param msg the contents that will be shown to the user
		 * @return response type of the click event
		 */
		public static ResponseType ShowMessage(Gtk.Window parent, MessageType messageType, string title, ButtonsType type, string msg)
		{
			ResponseType ret = (ResponseType)(-1);
			
			// The parent is attached below through TransientFor rather than here, so both
			// overloads build the dialog the same way.
			MessageDialog w = new MessageDialog(null, 
			                                    DialogFlags.Modal, 
			                                    messageType, 
			                                    type, 
			                                    msg
			                                   );
			
			w.TransientFor = parent;
			w.Icon = Resources.LoadIcon(Resources.IMG_RADIO_ICO);
			w.Title = title;
			w.WindowPosition = Gtk.WindowPosition.Center;
			
			// Run blocks until a button is pressed or the dialog is closed. The result is kept
			// before Destroy, which the dialog needs because it is not reused.
			ret = (ResponseType) w.Run();
			w.Destroy();
			
			return ret;
		}
		

	}
}
