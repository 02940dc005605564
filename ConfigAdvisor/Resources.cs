/*
 * Holds application-wide constants: user message texts, names of embedded images, the help file
 * name, a port number and group-ID bounds. LoadIcon reads an embedded image and scales it to
 * 32×32. Image constants are bare file names, and LoadIcon prepends DIR_IMAGES to form the
 * manifest resource name, so IMG_RADIO_ICO becomes "ConfigAdvisor.img.radio.ico".
 */
using System;
using System.Reflection;
using System.IO;

using Gdk;

namespace ConfigAdvisor
{
	public class Resources
	{
		/// <summary>
		/// Ends with a dot so that a file name can be appended directly.
		/// </summary>
		public const string DIR_IMAGES = "ConfigAdvisor.img.";
		/// <summary>
		/// Not const: it is read at type initialization, so it holds the working directory at that
		/// moment, not the executable's folder, and any code can reassign it.
		/// </summary>
		public static string APPLICATION_PATH = Environment.CurrentDirectory;

		/*
		 * Constants
		 */
		
		// port to connect to ARS
		public const int ARS_PORT = 4005;
				
		// values for ARS configuration file
		public const int MIN_GROUP_ID = 0;
		public const int MAX_GROUP_ID = 16776415;
		
		/*
		 * Messages
		 */
		public const string MSG_SAME_RADIO = "There is a radio with these information already." +
		                                     " Please make sure its ID and Network ID don't match any" +
		                                     " other radio.";
		public const string MSG_DEL_RADIO = "Are you sure you want to delete this radio?";
		public const string MSG_SAVE_CONFIG = "Configuration file was saved successfuly.";
		public const string MSG_UPDATE_VALUES = "The values that you entered are not valid." +
		                                        " Please check their ranges with the CPS Tool.";
		public const string MSG_REFRESH_ADVISOR = "You may lose radio information (CAI Network ID and" +
		                                          " CAI Group Network ID) when refreshing.\nDo you want continue?";
		                                          
		public const string MSG_EMPTY_FIELD = "Empty field.\nPlease write something.";
		public const string MSG_RADIO_LOST_ROUTE = "There is no radio with route associated.\n" +
		                                           "Please add a route for a local radio.";
		public const string MSG_ARS_CONN_ERROR = "Unable to establish connection ARS.";
		public const string MSG_ARS_SELECT_RADIO = "Please select an radio in the list.";
		public const string MSG_IMPOSSIBLE_PING = "This radio is not in the same CAI Network of the radio with route associated.";
		public const string MSG_PORT_CONNECT_NO_RADIOS = "It is necessary at least two radios in the same CAI Network to perform Port Connect.";
		
		
		/*
		 * Image resources
		 */
		public const string IMG_RADIO_PORTABLE_ROUTE = "radio_portable_route.png";
		public const string IMG_PORTABLE_RADIO       = "portable.png";
		public const string IMG_MOBILE_ROUTE         = "radio_mobile_route.png";
		public const string IMG_MOBILE_RADIO         = "mobile.png";
		public const string IMG_RADIO_ICO            = "radio.ico";
		
		/*
		 * Help file
		 */
		public const string HELP_FILE = "GARLEVIK Config Advisor Manual.pdf";
		public const string HELP_FILE_NOT_FOUND = "Could not find the help file.\nTry to reinstall the application.";
		
		/**
		 * Loads a icon given the name of the file
		 * 
		 * @param name file name (including extension)
		 * @return Pixbuf of the icon
		 */
		public static Pixbuf LoadIcon(string name)
		{
			Assembly assemblyCurr = Assembly.GetExecutingAssembly();
			// GetManifestResourceStream returns null when no resource has this name. The using
			// block disposes the stream once the Pixbuf has been built from it.
			using (Stream imageStream = assemblyCurr.GetManifestResourceStream(DIR_IMAGES + name))
			{
				// This constructor scales the image to 32×32 whatever its stored size.
				Pixbuf myImg = new Pixbuf(imageStream, 32, 32);
				
				return myImg;
			}
		}
		
		
	}
}
