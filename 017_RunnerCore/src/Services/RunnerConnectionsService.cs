using System.ComponentModel;
using System.Runtime.CompilerServices;
using EvvivioRpa.MasterConnection.MasterConnectors;
using EvvivioRpa.MasterConnection.QueueHost;

namespace Runner.Core.Services
{
  /// <summary>
  /// The Runner's connection to a master: the connector made for the connection contact in use.
  /// </summary>
  public class RunnerConnectionsService : IRunnerConnectionsService
  {
    private MasterConnector _masterConnector;

    public event PropertyChangedEventHandler PropertyChanged;

    public MasterConnector MasterConnector
    {
      get => _masterConnector;
      private set
      {
        _masterConnector = value;
        OnPropertyChanged();
      }
    }

    /// <summary>The master's queue of task runs; there is none until a queue host is joined.</summary>
    public IQueueHubConnection QueueConnection { get; private set; }

    public void CreateMasterConnector(string uri, string login, string password)
    {
      MasterConnector = new MasterConnector(new Uri(uri), login, password);
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
      => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}
