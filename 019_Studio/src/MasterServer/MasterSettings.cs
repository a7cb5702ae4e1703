namespace Studio.MasterServer;

/// <summary>
/// The master the Studio signs in at when a tool needs it and no connection is made yet: the settings
/// (environment variables) <see cref="AddressVariable"/>, <see cref="LoginVariable"/> and <see cref="PasswordVariable"/>.
/// </summary>
public static class MasterSettings
{
    public const string AddressVariable = "EVVIVIO_MASTER_URL";
    public const string LoginVariable = "EVVIVIO_MASTER_LOGIN";
    public const string PasswordVariable = "EVVIVIO_MASTER_PASSWORD";

    /// <summary>Signs in at the master of the settings unless the connection is made.</summary>
    /// <exception cref="InvalidOperationException">No master address is set.</exception>
    public static async Task EnsureConnectedAsync(this UserConnection connection, CancellationToken cancellationToken = default)
    {
        if (connection.IsConnected)
        {
            return;
        }

        if (!Uri.TryCreate(Environment.GetEnvironmentVariable(AddressVariable), UriKind.Absolute, out var address))
        {
            throw new InvalidOperationException(
                $"The Studio is not connected to a master: set {AddressVariable} to its address, with {LoginVariable} and {PasswordVariable}.");
        }

        await connection.ConnectAsync(address, Environment.GetEnvironmentVariable(LoginVariable) ?? "",
            Environment.GetEnvironmentVariable(PasswordVariable) ?? "", cancellationToken).ConfigureAwait(false);
    }
}
