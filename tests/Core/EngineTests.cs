/*
 * Exercises the script engine in three ways: whole projects run by RobotCoreExecutor and awaited
 * through its events, scripts built in memory and run by ScriptProcessor, and scripts saved and
 * read back by FileSaver. The in-memory tests build a step tree with small helpers. Step makes an
 * executable step for an activity and gives its properties expressions, Set makes a variable
 * assignment, NewScript puts the steps at the top of a new script, and Run executes it and returns
 * the processor so its Context can be checked. Say and Twice are test activities: one writes a log
 * line, the other has a required input and an output. MigratorTests checks the project format
 * migrator with one fake migration from version 0.
 */
using BR.BaseActivities;
using BR.Core;
using BR.Core.Attributes;
using BR.Core.Base;
using BR.Logic;
using BR.Logic.Processor;
using BR.Logic.Savers;
using CodeContractor.Exceptions;
using Robot.Core;

namespace Tests.Core;

public class EngineTests
{
    /// <summary>
    /// Resolved next to the test assembly, so the sample project has to be copied to the build
    /// output under samples/Example.
    /// </summary>
    private static readonly string ExampleProject = Path.Combine(AppContext.BaseDirectory, "samples", "Example", "Example.pixproj");

    /// <summary>
    /// Logs Text at debug level. A null Text logs an empty string instead of failing. The activity
    /// test expects this line to reach the processor's Log event.
    /// </summary>
    public class Say : Activity
    {
        public string? Text { get; set; }

        public override void Execute(int? optionID) => Logger.Debug(Text ?? "");
    }

    /// <summary>
    /// Input is marked required, so running a Twice step without it is expected to fail with
    /// PropertyException before the doubling runs. Result is marked as an output, and the step's
    /// "Result" property value names the variable that receives it.
    /// </summary>
    public class Twice : Activity
    {
        [IsRequired(true)]
        public int? Input { get; set; }

        [IsOut(true, false)]
        public int Result { get; set; }

        public override void Execute(int? optionID) => Result = Input!.Value * 2;
    }

    /// <summary>
    /// The cast fails with InvalidCastException if the factory returns a step that is not
    /// executable. Each pair sets a property expression, which is evaluated when the step runs.
    /// SetPropertyValue, used elsewhere, sets plain values such as an output variable name or a
    /// target Id.
    /// </summary>
    private static ExecutableStep Step<T>(params (string Name, string Expression)[] expressions) where T : Activity
    {
        var step = (ExecutableStep)StepFactory.Create(typeof(T));
        foreach (var (name, expression) in expressions)
        {
            step.SetPropertyExpression(name, expression);
        }

        return step;
    }

    private static PropertySet Set(string variable, string expression) => new() { VariableName = variable, Expression = expression };

    private static Script NewScript(params AbstractStep[] steps)
    {
        var script = new Script();
        script.Logic.Insert(0, steps, false);
        return script;
    }

    /// <summary>
    /// Runs synchronously on the calling thread, so a step's exception reaches the caller. The
    /// failing-step tests rely on this with Assert.Throws.
    /// </summary>
    private static ScriptProcessor Run(Script script)
    {
        var processor = new ScriptProcessor(script);
        processor.Run();
        return processor;
    }

    /// <summary>
    /// A robot exception fails the wait through SetException, so the test fails at once instead of
    /// hitting the one-minute limit. The asserts expect count 4 to give total 10 here, and the next
    /// test expects count 5 to give 15.
    /// </summary>
    [Fact]
    public async Task Robot_runs_the_example_project_to_its_finish()
    {
        using var robot = new RobotCoreExecutor();
        var finished = new TaskCompletionSource();
        var steps = new List<string>();
        // Every connection log message is kept, and only those ending in the step text "i = i + 1"
        // are counted. Four such lines are expected for count 4.
        robot.OnConnectionLog += (_, e) => steps.Add(e.Message);
        robot.OnFinish += (_, _) => finished.SetResult();
        robot.OnRobotException += (_, e) => finished.SetException(new Exception(e.Message));

        await robot.StartAsync(ExampleProject, "", "{\"count\": 4}", true, false, RobotStartedBy.User);
        await finished.Task.WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Equal(10, robot.Context!.Get("total"));
        Assert.Equal("10 is 10 or less", robot.Context.Get("verdict"));
        Assert.Equal(4, steps.Count(s => s.EndsWith("i = i + 1")));
    }

    [Fact]
    public async Task Robot_takes_a_zipped_project_and_a_parameter_given_as_an_expression()
    {
        // A unique name in the temp folder keeps parallel runs from sharing the zip. The zip holds
        // the example folder's contents, and the start call names Main.pix as the script to run.
        var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        System.IO.Compression.ZipFile.CreateFromDirectory(Path.GetDirectoryName(ExampleProject)!, zip);
        using var robot = new RobotCoreExecutor();
        var finished = new TaskCompletionSource();
        robot.OnFinish += (_, _) => finished.SetResult();

        // The parameter is given as the string "2 + 3". The verdict "15 is over 10" shows that it
        // is expected to be evaluated as an expression, giving 5, rather than taken as text.
        await robot.StartAsync(zip, "Main.pix", "{\"count\": \"2 + 3\"}", false, true, RobotStartedBy.User);
        await finished.Task.WaitAsync(TimeSpan.FromMinutes(1));
        File.Delete(zip);

        Assert.Equal("15 is over 10", robot.Context!.Get("verdict"));
    }

    [Fact]
    public async Task Stop_ends_a_running_robot_with_the_stop_event_only()
    {
        // Builds an endless loop: n = 0, then a GoTo whose GUID property points back at that first
        // step's Id. The loop is saved as a one-file project with Main.pix marked as main, so only
        // Stop can end it.
        var dir = Directory.CreateTempSubdirectory().FullName;
        var script = NewScript(Set("n", "0"), Step<GoToStep>());
        ((ExecutableStep)script.Logic.Childs[1]).SetPropertyValue("GUID", script.Logic.Childs[0].Id);
        var saver = new FileSaver(Path.Combine(dir, "Loop.pixproj"));
        saver.SaveProject(new Project { Name = "Loop", Files = { new ProjectFile { Path = "Main.pix", IsMain = true } } });
        saver.SaveScript(script, Path.Combine(dir, "Main.pix"));
        using var robot = new RobotCoreExecutor();
        var started = new TaskCompletionSource();
        var events = new List<string>();
        // The first log message shows the loop is running. TrySetResult ignores every later
        // message.
        robot.OnConnectionLog += (_, _) => started.TrySetResult();
        robot.OnFinish += (_, _) => events.Add("finish");
        robot.OnStop += (_, _) => events.Add("stop");

        await robot.StartAsync(Path.Combine(dir, "Loop.pixproj"), "", "", true, false, RobotStartedBy.User);
        await started.Task.WaitAsync(TimeSpan.FromMinutes(1));
        // The run is stopped while the loop is still going. The assert expects only the stop
        // event, with no finish event after it.
        await robot.StopAsync(true).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(new[] { "stop" }, events);
    }

    [Fact]
    public void Saved_script_reads_back_with_its_tree_values_and_parameters()
    {
        // A single temp file serves as both the saver's project path and the script path. The tree
        // is a disabled comment, then an If whose IfTrue branch holds a Twice step.
        var path = Path.GetTempFileName();
        var twice = Step<Twice>(("Input", "x"));
        twice.SetPropertyValue("Result", "y");
        var comment = new CommentStep { Text = "note", EnableStatus = false };
        var ifStep = Step<If>(("Condition", "y > 2"));
        ifStep.Add(StepFactory.Create(typeof(IfTrue)), false);
        ifStep.Childs[0].Add(twice, false);
        var script = NewScript(comment, ifStep);
        // The parameter's Type is a System.Type, and the final assert checks that it reads back as
        // typeof(int).
        script.Parameters.Add(new Parameter { Name = "x", Type = typeof(int), DefaultValueExpression = "3", RunnerType = BR.Enums.ScriptParameterType.INPUT });

        new FileSaver(path).SaveScript(script, path);
        var read = new FileSaver(path).ReadScript(path);

        var readIf = (ExecutableStep)read.Logic.Childs[1];
        var readTwice = (ExecutableStep)readIf.Childs[0].Childs[0];
        Assert.False(read.Logic.Childs[0].EnableStatus);
        Assert.Equal("y > 2", readIf.GetPropertyValue("Condition").Expression);
        Assert.Equal(typeof(Twice), readTwice.ActivityType);
        // Ids are expected to survive a save, which keeps GoTo targets, stored as Ids, valid after
        // reading.
        Assert.Equal(twice.Id, readTwice.Id);
        Assert.Equal("y", readTwice.GetPropertyValue("Result").Value);
        // 4 fits a depth-first count that starts at 1: comment 1, If 2, IfTrue 3, Twice 4. The
        // "Step 2 " message in the failing-step test fits the same count.
        Assert.Equal(4, readTwice.GlobalIndex);
        Assert.Equal(typeof(int), read.Parameters.Single().Type);
    }

    [Fact]
    public void Activity_gets_its_values_and_its_output_and_log_reach_the_run()
    {
        // The expression is a C# interpolated string, evaluated when Say runs. Twice comes first
        // in the script, so y already holds 42 (21 doubled) by then.
        var say = Step<Say>(("Text", "$\"y is {y}\""));
        var twice = Step<Twice>(("Input", "21"));
        twice.SetPropertyValue("Result", "y");
        var processor = new ScriptProcessor(NewScript(twice, say));
        var log = new List<string>();
        processor.Log += (_, e) => log.Add(e.Message);

        processor.Run();

        Assert.Equal(42, processor.Context.Get("y"));
        Assert.Equal(new[] { "y is 42" }, log);
    }

    [Fact]
    public void Branches_run_only_the_first_chosen_one()
    {
        // The If is false, and both ElseIf branches are true. Only the first true one is expected
        // to run, so a ends up "else if" and the later branch and the else branch are skipped.
        var ifStep = Step<If>(("Condition", "false"));
        var elseIf = Step<ElseIf>(("Condition", "true"));
        var laterElseIf = Step<ElseIf>(("Condition", "true"));
        var otherwise = StepFactory.Create(typeof(IfFalse));
        elseIf.Add(Set("a", "\"else if\""), false);
        laterElseIf.Add(Set("a", "\"later\""), false);
        otherwise.Add(Set("a", "\"else\""), false);
        // Branches are inserted in their running order: the empty IfTrue, the two ElseIf steps,
        // then IfFalse.
        ifStep.Insert(0, new[] { StepFactory.Create(typeof(IfTrue)), elseIf, laterElseIf, otherwise }, false);

        // The Switch value is 2 and the only Case is 1, so DefaultCase is expected to set b.
        var switchStep = Step<Switch>(("Value", "2"));
        var one = Step<Case>(("Value", "1"));
        var fallback = StepFactory.Create(typeof(DefaultCase));
        one.Add(Set("b", "\"one\""), false);
        fallback.Add(Set("b", "\"default\""), false);
        switchStep.Insert(0, new[] { one, fallback }, false);

        var context = Run(NewScript(ifStep, switchStep)).Context;

        Assert.Equal("else if", context.Get("a"));
        Assert.Equal("default", context.Get("b"));
    }

    [Fact]
    public void Return_leaves_its_container_and_at_the_top_ends_the_script()
    {
        var ifStep = Step<If>(("Condition", "true"));
        var then = StepFactory.Create(typeof(IfTrue));
        // Inside IfTrue, the return skips a = 2, leaving a at 1, but the run continues after the
        // If. At the top level, the second return ends the script before b = 2.
        then.Insert(0, new[] { Set("a", "1"), StepFactory.Create(new ReturnFromContainer()), Set("a", "2") }, false);
        ifStep.Add(then, false);
        var script = NewScript(ifStep, Set("b", "1"), StepFactory.Create(new ReturnFromContainer()), Set("b", "2"));

        var context = Run(script).Context;

        Assert.Equal(1, context.Get("a"));
        Assert.Equal(1, context.Get("b"));
    }

    [Fact]
    public void Go_to_reaches_an_enclosing_container_but_not_into_another()
    {
        // Trace: a = 0, then the target sets a to 1. The ConditionalGoTo inside IfTrue jumps back
        // to the target while a < 3, so a becomes 2 and then 3. Once a is 3 the condition fails
        // and the script ends with a = 3.
        var target = Set("a", "a + 1");
        var leave = Step<ConditionalGoTo>(("Condition", "a < 3"));
        leave.SetPropertyValue("GUID", target.Id);
        var then = StepFactory.Create(typeof(IfTrue));
        then.Add(leave, false);
        var ifStep = Step<If>(("Condition", "true"));
        ifStep.Add(then, false);
        var context = Run(NewScript(Set("a", "0"), target, ifStep)).Context;
        Assert.Equal(3, context.Get("a"));

        var inner = Set("b", "1");
        var otherThen = StepFactory.Create(typeof(IfTrue));
        otherThen.Add(inner, false);
        var otherIf = Step<If>(("Condition", "false"));
        otherIf.Add(otherThen, false);
        // The jump aims into the IfTrue branch of another If that never runs. That is expected to
        // throw StepExecutionException naming the GoTo step, not the target.
        var jump = (ExecutableStep)StepFactory.Create(new GoToStep { GUID = inner.Id });
        var error = Assert.Throws<StepExecutionException>(() => Run(NewScript(otherIf, jump)));
        Assert.Same(jump, error.Step);
    }

    [Fact]
    public void Failing_steps_are_reported_with_the_step_and_the_cause()
    {
        // "1 +* 2" does not compile. The error is expected to name the failing step, hold the
        // CompilationException, and start with "Step 2 " because it is the second step.
        var badCode = Set("a", "1 +* 2");
        var error = Assert.Throws<StepExecutionException>(() => Run(NewScript(Set("b", "1"), badCode)));
        Assert.Same(badCode, error.Step);
        Assert.IsType<CompilationException>(error.InnerException);
        Assert.StartsWith("Step 2 ", error.Message);

        var missing = Step<Twice>();
        error = Assert.Throws<StepExecutionException>(() => Run(NewScript(missing)));
        Assert.IsType<BR.PropertyException>(error.InnerException);

        // This expression compiles but fails when run. The FormatException from int.Parse is
        // expected as the inner exception.
        var throwing = Set("a", "int.Parse(\"x\")");
        error = Assert.Throws<StepExecutionException>(() => Run(NewScript(throwing)));
        Assert.IsType<FormatException>(error.InnerException);
    }

    [Fact]
    public void A_failing_step_in_a_try_runs_the_catch_branch_with_the_error_and_without_one_the_error_is_reported()
    {
        // Builds TryCatch > Try { tried; after = 1 }, plus a Catch branch if asked. The Catch
        // branch stores the type name of the variable exception, which the engine provides inside
        // the branch.
        static ExecutableStep TryCatchOf(AbstractStep tried, bool withCatch)
        {
            var tryCatch = StepFactory.Create(typeof(TryCatch));
            var tryBranch = StepFactory.Create(typeof(Try));
            tryBranch.Insert(0, new[] { tried, Set("after", "1") }, false);
            tryCatch.Add(tryBranch, false);
            if (withCatch)
            {
                var catchBranch = StepFactory.Create(typeof(Catch));
                catchBranch.Add(Set("caught", "exception.GetType().Name"), false);
                tryCatch.Add(catchBranch, false);
            }
            return (ExecutableStep)tryCatch;
        }

        // The failure skips the rest of the Try branch, so after is never set. The Catch branch
        // runs, and the script then goes on to b = 1.
        var context = Run(NewScript(TryCatchOf(Set("a", "int.Parse(\"x\")"), true), Set("b", "1"))).Context;
        Assert.Equal(nameof(FormatException), context.Get("caught"));
        Assert.False(context.Contains("after"));
        Assert.Equal(1, context.Get("b"));

        context = Run(NewScript(TryCatchOf(Set("a", "1"), true))).Context;
        Assert.False(context.Contains("caught"));

        // Without a Catch branch, the error is expected to leave the TryCatch as a
        // StepExecutionException.
        Assert.Throws<StepExecutionException>(() => Run(NewScript(TryCatchOf(Set("a", "int.Parse(\"x\")"), false))));
    }

    [Fact]
    public async Task Debug_run_pauses_at_a_breakpoint_until_resumed()
    {
        var stop = Set("a", "2");
        stop.HaveBreakPoint = true;
        // The breakpoint takes effect because IsDebug is set.
        var processor = new ScriptProcessor(NewScript(Set("a", "1"), stop)) { IsDebug = true };
        var paused = new TaskCompletionSource<AbstractStep>();
        processor.Paused += (_, e) => paused.SetResult(e.Step);

        // Run blocks while paused, so it runs on another thread. The Paused event hands back the
        // step before it runs, so a is still 1.
        var run = Task.Run(() => processor.Run());
        Assert.Same(stop, await paused.Task.WaitAsync(TimeSpan.FromMinutes(1)));
        Assert.Equal(1, processor.Context.Get("a"));
        processor.Resume();
        await run.WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Equal(2, processor.Context.Get("a"));
    }

    [Fact]
    public void Disabled_and_comment_steps_are_skipped()
    {
        var disabled = Set("a", "2");
        disabled.EnableStatus = false;

        // The comment's text looks like an assignment but must not run. The disabled step is
        // skipped too, so a stays 1.
        var context = Run(NewScript(Set("a", "1"), new CommentStep { Text = "a = 3" }, disabled)).Context;

        Assert.Equal(1, context.Get("a"));
    }
}

/// <summary>
/// A version-0 project is expected to need migration, to gain the file added by AddsScript, and to
/// be saved so a reload no longer needs migration. A version-99 file is expected to be refused with
/// NotSupportedException.
/// </summary>
public class MigratorTests
{
    private sealed class AddsScript : BR.Migrations.Core.IMigration
    {
        /// <summary>
        /// Matches the FormatVersion 0 written into the test file, so this migration applies to it.
        /// </summary>
        public int FromVersion => 0;

        public Task MigrateAsync(BR.Migrations.Core.Data.IMigrationObject project, CancellationToken cancellationToken)
        {
            project.Project.Files.Add(new ProjectFile { Path = "Added.pix" });
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task Older_project_is_migrated_and_saved_and_a_newer_one_is_refused()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var path = Path.Combine(dir, "Old.pixproj");
        File.WriteAllText(path, "{\"Name\":\"Old\",\"FormatVersion\":0,\"Files\":[]}");
        var migrator = new BR.Migrations.Core.Migrator(new[] { new AddsScript() }, new BR.Migrations.Core.MigrationBackupper());

        Assert.True(migrator.ShouldMigrate(await migrator.LoadFromAsync(path)));
        await migrator.LoadAndMigrate(path, BR.Migrations.Core.MigrationSettings.WithoutBackup, CancellationToken.None);

        var migrated = await migrator.LoadFromAsync(path);
        Assert.False(migrator.ShouldMigrate(migrated));
        Assert.Equal("Added.pix", migrated.Project.Files.Single().Path);

        File.WriteAllText(path, "{\"Name\":\"New\",\"FormatVersion\":99,\"Files\":[]}");
        await Assert.ThrowsAsync<NotSupportedException>(() => migrator.LoadAndMigrate(path, null, CancellationToken.None));
    }
}
