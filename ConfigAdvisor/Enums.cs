namespace ConfigAdvisor
{
	/**
	 * Kinds of ping performed on a radio.
	 */
	public enum PingType : int
	{
		/// <summary>
		/// Values are explicit; keep them stable if stored or cast to int.
		/// </summary>
		REMOTE         = 0,
		LOCAL_NO_ROUTE = 1,
		LOCAL_ROUTE    = 2,
	}
	
	/**
	 * Results of creating the list of radios to ping.
	 */
	public enum ResultRadiosToPing : int
	{
		SUCCESS        = 0,
		ROUTE_LOST     = 1,
		DIFFERENT_NETS = 2,
		NO_RADIOS      = 3,
	}
}
