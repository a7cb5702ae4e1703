/*
 * Pairs one D-Bus connection with one destination name, and hands itself to each proxy it creates
 * for an object path, so those proxies share both.
 */
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core;

internal class DBusService(Connection connection, string destination)
{
    public Connection Connection { get; } = connection;

    public string Destination { get; } = destination;

    public Freedesktop CreateDBus(ObjectPath path)
    {
        return new(this, path);
    }

    public Monitoring CreateMonitoring(ObjectPath path)
    {
        return new(this, path);
    }

    public Stats CreateStats(ObjectPath path)
    {
        return new(this, path);
    }
}
