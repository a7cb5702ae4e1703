using BR.Core;
using BR.Core.Remote;
using BR.Remote.Client;
using BR.Remote.Commands;
using Evvivio.Common.Extensions;
using Newtonsoft.Json;
using Splat;

namespace Activities.Web
{
    /// <summary>A browser step that can run in a remote Citrix session.</summary>
    public interface ICitrixWebActivity
    {
    }

    public static class CitrixWebActivityExtensions
    {
        /// <summary>
        /// The runtimer that has the step run by the agent in the Citrix session, over the client
        /// registered under the contract "citrix".
        /// </summary>
        public static IRemoteRuntimer GetCitrixRuntimer(this ICitrixWebActivity activity)
            => new CitrixRuntimer(Locator.Current.GetRequiredService<IRemoteClient>("citrix"),
                new RemoteMessageFactory(new RemoteMessageFactoryOptions { MessageVersion = new Version(3, 0) }));

        private sealed class CitrixRuntimer(IRemoteClient client, IRemoteMessageFactory factory) : IRemoteRuntimer
        {
            /// <summary>Sends the step's option and property values; the agent runs it there.</summary>
            public void Execute(Activity activity, int? optionID)
            {
                var settings = new JsonSerializerSettings { ContractResolver = new StepValuesResolver() };
                var argument = new { Option = optionID, Properties = JsonConvert.SerializeObject(activity, settings) };
                var command = factory.CreateCommand(activity.GetType(), RemoteCommands.Execute, argument);
                var reply = client.SendAsync(command, activity.CancellationToken).GetAwaiter().GetResult();
                if (reply.Error is not null)
                {
                    throw new InvalidOperationException(reply.Error);
                }
            }
        }

        /// <summary>The values of a step's own settable properties; the browser stays in the remote session.</summary>
        private sealed class StepValuesResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
                => base.CreateProperties(type, memberSerialization)
                    .Where(p => p.Writable && p.PropertyType != typeof(global::Web.Core.WebBrowser)
                                && p.DeclaringType != typeof(Activity) && p.PropertyType != typeof(CancellationToken))
                    .ToList();
        }
    }
}
