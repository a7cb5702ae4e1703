/*
 * Runs a sample prompts project through the robot executor while a communicator server, made fresh
 * for each test, plays the Runner's end of the pipe. The constructor records every received
 * message in a list. It also joins the robot's finish and exception events into one completion
 * source. Each test then adds its own answering handler, starts the robot and awaits that source.
 * The wait value passed as JSON input sets the prompts' timeout, and afterwards the robot's
 * context is read to see which answer was stored.
 */
using Interactive.Runner;
using Robot.Core;
using Runner.ActivitiesCommunication;
using Splat;

namespace Tests.InteractiveRunner;

/// <summary>The prompts project run by the engine, with the Runner's pipe server answering.</summary>
// The robots' prompts reach the Runner over one named pipe, so these tests do not run beside the Runner's.
[Collection("Runner")]
public class PromptTests : IDisposable
{
    private static readonly string PromptsProject = Path.Combine(AppContext.BaseDirectory, "samples", "Prompts", "Prompts.pixproj");

    private readonly CommunicatorActivityServer _server;
    private readonly RobotCoreExecutor _robot = new();
    /// <summary>
    /// Completed by the finish event, or faulted with the robot's exception message, so an awaiting
    /// test fails at once instead of waiting out its time limit.
    /// </summary>
    private readonly TaskCompletionSource _finished = new();
    private readonly List<CommunicatorMessage> _prompts = new();

    public PromptTests()
    {
        Locator.CurrentMutable.RegisterInteractiveRunner();
        _server = CommunicatorActivityServerFactory.GetServer(Guid.NewGuid(), Guid.NewGuid());
        // This handler is added first, so it runs before any handler a test adds and every prompt
        // is recorded before it is answered.
        _server.RecieveMessage += (_, message) => _prompts.Add(message);
        _robot.OnFinish += (_, _) => _finished.TrySetResult();
        _robot.OnRobotException += (_, e) => _finished.TrySetException(new Exception(e.Message));
    }

    public void Dispose()
    {
        _robot.Dispose();
        _server.Dispose();
    }

    private Task RunAsync(int wait)
        => _robot.StartAsync(PromptsProject, "", $"{{\"wait\": {wait}}}", false, false, RobotStartedBy.User);

    [Fact]
    public async Task Message_box_and_input_box_reach_the_Runner_and_the_typed_answer_is_stored()
    {
        // As the Runner does: a message box without timeout is answered at once, an input box by the user.
        _server.RecieveMessage += (_, message) => _server.Send(message.TypeMessage == "MessageBox"
            ? CommunicatorMessage.DefaultMessage
            : new CommunicatorMessage { Text = "Ada", TypeMessage = "InputBox" });

        await RunAsync(0);
        await _finished.Task.WaitAsync(TimeSpan.FromMinutes(1));

        // The message box must reach the server before the input box, and each is answered before
        // the next is sent.
        Assert.Equal(new[] { "MessageBox", "InputBox" }, _prompts.Select(p => p.TypeMessage));
        Assert.Equal(("The robot asks for your name next.", "Prompts", 0), (_prompts[0].Text, _prompts[0].Title, _prompts[0].Timeout));
        Assert.Equal("What is your name?", _prompts[1].Text);
        Assert.Equal("Hello, Ada!", _robot.Context!.Get("greeting"));
        // Once both prompts have been answered, the server must not still be waiting to send.
        Assert.False(_server.IsWaitingSend);
    }

    [Fact]
    public async Task Unanswered_prompts_get_the_default_empty_answer_when_their_timeout_ends()
    {
        var timedOut = 0;
        // Each prompt schedules the default answer after its own timeout, and the callback counts
        // how many defaults actually fired.
        _server.RecieveMessage += (_, message) => _server.SendDefaultMessage(message.Timeout, () =>
        {
            Interlocked.Increment(ref timedOut);
            return Task.CompletedTask;
        });

        await RunAsync(1);
        await _finished.Task.WaitAsync(TimeSpan.FromMinutes(1));

        // Both prompts timed out, and the empty default answer left the name blank in the
        // greeting.
        Assert.Equal(2, timedOut);
        Assert.Equal(1, _prompts[1].Timeout);
        Assert.Equal("Hello, !", _robot.Context!.Get("greeting"));
    }

    [Fact]
    public async Task An_answer_before_the_timeout_cancels_the_default_so_it_cannot_answer_the_next_prompt()
    {
        _server.RecieveMessage += (_, message) =>
        {
            if (message.TypeMessage == "MessageBox")
            {
                // A default is scheduled and then beaten by an immediate answer. The input box is
                // only answered two seconds later, so a default that was not cancelled would have
                // answered it with empty text first.
                _server.SendDefaultMessage(message.Timeout);
                _server.Send(CommunicatorMessage.DefaultMessage);
                return;
            }

            // The user answers the input box later than the message box's timeout would have.
            _ = Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(_ => _server.Send(new CommunicatorMessage { Text = "Grace" }));
        };

        await RunAsync(1);
        await _finished.Task.WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Equal("Hello, Grace!", _robot.Context!.Get("greeting"));
    }

    [Fact]
    public async Task Stopping_a_robot_that_waits_on_a_prompt_ends_the_run_and_tells_the_Runner()
    {
        var prompted = new TaskCompletionSource();
        var ended = new List<bool>();
        _server.RecieveMessage += (_, _) => prompted.TrySetResult();
        _server.OnErrorOrException += (_, isStop) => ended.Add(isStop);
        // Forwarding the robot's stop event lets the server report the stop through
        // OnErrorOrException with true.
        _robot.OnStop += _server.Robot_OnStop;

        await RunAsync(0);
        await prompted.Task.WaitAsync(TimeSpan.FromMinutes(1));
        // Stopping while the input box is unanswered must return within thirty seconds. The finish
        // event must not fire, so the completion source stays pending.
        await _robot.StopAsync(true).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(new[] { true }, ended);
        Assert.True(_server.RobotStopped);
        Assert.True(_server.IsWaitingSend);
        Assert.False(_finished.Task.IsCompleted);
    }
}
