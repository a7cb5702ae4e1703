namespace Runner.Core.Statuses
{
	/// <summary>
	/// State of a connection contact's link to a master server. The zero value, NotLogged, is the
	/// idle state of a connection nobody has signed in with yet.
	/// </summary>
	public enum ConnectionStatus
	{
		/// <summary>Not signed in; also raised when a master is left.</summary>
		NotLogged,
		/// <summary>The contact is being prepared for a connection (its tasks are being matched).</summary>
		Establishing,
		/// <summary>A connection attempt is under way.</summary>
		Connecting,
		/// <summary>The master answered and the session is open.</summary>
		Connected,
		/// <summary>Signed in; raised when a master is joined.</summary>
		Logged,
		/// <summary>At least one master is connected (the value the connection event is compared with).</summary>
		IsConnected,
		/// <summary>The master is reachable and its remote tasks can be read.</summary>
		Online,
		/// <summary>The last connection step succeeded; tasks can be loaded.</summary>
		Success,
		/// <summary>A disconnection is under way.</summary>
		Disconnecting,
		/// <summary>The contact's settings could not be loaded.</summary>
		NotLoaded
	}
}
