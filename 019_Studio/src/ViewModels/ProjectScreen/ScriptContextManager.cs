using BR.Engine;
using BR.Logic;

namespace Studio.ViewModels.ProjectScreen;

/// <summary>The variables a step's expressions can use in a script: the script's parameters.</summary>
public class ScriptContextManager
{
    private readonly Script _script;

    public ScriptContextManager(Script script) => _script = script;

    /// <summary>
    /// The context of the step: each parameter of the script with its type; with
    /// <paramref name="withValues"/>, also with the value of its default expression (a default that
    /// fails leaves the value null).
    /// </summary>
    public Task<Context> GetStepContextAsync(AbstractStep step, bool withValues) => Task.Run(() =>
    {
        var context = new Context();
        foreach (var parameter in _script.Parameters)
        {
            object? value = null;
            if (withValues && !string.IsNullOrWhiteSpace(parameter.DefaultValueExpression))
            {
                try
                {
                    value = Coder.ExecuteExpression(parameter.DefaultValueExpression, _script.AllNamespaces, context);
                }
                catch (Exception)
                {
                    value = null; // a default that does not evaluate here has no value yet
                }
            }
            context.Set(parameter.Name, parameter.Type, value);
        }
        return context;
    });
}
