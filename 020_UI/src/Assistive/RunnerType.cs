/*
 * Builds a fixed list of three script parameter kinds once, pairs each kind with a resource title,
 * and exposes the list through a static property.
 */
using BR.Enums;
using System.Collections.Generic;
using UI.Resources;

namespace UI.Assistive;
public class RunnerTypeParameter
{
    public string Title { get; set; }
    public ScriptParameterType scriptParameterType { get; set; }
}

public static class RunnerTypes
{
    private static List<RunnerTypeParameter> InitializeTypes()
    {
        return new List<RunnerTypeParameter>
        {
            new RunnerTypeParameter{
            Title = SimpleTypeNames.Controls_ScriptParams_Default,
                scriptParameterType = ScriptParameterType.INPUT
            },
            new RunnerTypeParameter{
                Title = SimpleTypeNames.Controls_ScriptParams_Readonly,
                scriptParameterType = ScriptParameterType.READONLY
            },
            new RunnerTypeParameter{
                Title = SimpleTypeNames.Controls_ScriptParams_Hidden,
                scriptParameterType = ScriptParameterType.HIDDEN
            }
        };
    }

    /// <summary>
    /// Runs InitializeTypes once, when the class is first used; nothing assigns this field again.
    /// </summary>
    private static List<RunnerTypeParameter> _runnerTypeParameters = InitializeTypes();

    /// <summary>
    /// Returns the same list instance on every call, so any change made by one caller is seen by
    /// all callers.
    /// </summary>
    public static List<RunnerTypeParameter> RunnerTypeParameters => _runnerTypeParameters;

}
