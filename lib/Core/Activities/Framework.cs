using BR.Core;

namespace BR.Core.Remote
{
    /// <summary>An activity that can run in a remote session instead of on this machine.</summary>
    public interface IRemoteActivity
    {
        /// <summary>The runtimer that runs the activity remotely; null to run it here.</summary>
        IRemoteRuntimer GetRemoteRuntimer(int? selectedOption);
    }

    public interface IRemoteRuntimer
    {
        void Execute(Activity activity, int? optionID);
    }
}

namespace BR.Serialization
{
    /// <summary>What is saved of an object so that it can be found or made again.</summary>
    public interface ISerializableIdentifier<out T>
    {
        T ToObject();
    }
}

namespace BR.Extensions
{
    public static class CancellationTokenExtensions
    {
        /// <summary>A source cancelled with <paramref name="token"/> or when <paramref name="timeout"/> has passed.</summary>
        public static CancellationTokenSource WithTimeout(this CancellationToken token, TimeSpan timeout)
        {
            var source = CancellationTokenSource.CreateLinkedTokenSource(token);
            source.CancelAfter(timeout);
            return source;
        }
    }
}
