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
		/// <summary>Signed in: what the connection event tells when a master is joined (NotLogged when it is left).</summary>
		Logged,
		/// <summary>A disconnection is under way.</summary>
		Disconnecting,
		/// <summary>The contact's settings could not be loaded.</summary>
		NotLoaded
	}
}
