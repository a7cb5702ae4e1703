/*
 * Loads and saves a project file and its scripts as JSON, mapping each script's step tree to and
 * from nested JSON objects. ReadScript and SaveScript go through ReadSteps/ReadStep and
 * WriteSteps/WriteStep, which recurse into child steps; the same step writers back the text form
 * used by WriteStepsText and ReadStepsText. Activity and parameter types are stored as names and
 * turned back into types by ResolveType. A step whose activity can't be resolved is kept as its
 * raw JSON and written back from it. The project path is resolved once and cached, so every later
 * call uses the same file.
 */
using BR.Enums;
using BR.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BR.Logic.Savers
{
    /// <summary>
    /// Reads and writes projects (<c>*.pixproj</c>) and their scripts (<c>*.pix</c>), both JSON.
    /// </summary>
    public class FileSaver
    {
        public const int CurrentFormatVersion = 1;
        public const string ProjectExtension = ".pixproj";
        public const string ScriptExtension = ".pix";

        private readonly string _path;
        /// <summary>
        /// Filled on the first use of ProjectFilePath and never reset.
        /// </summary>
        private string? _projectFilePath;

        /// <param name="path">The project file, or a folder holding one.</param>
        public FileSaver(string path)
        {
            _path = path;
        }

        /// <summary>The project file: the path given, or the first project file under the folder given.</summary>
        public string ProjectFilePath
            => _projectFilePath ??= Directory.Exists(_path)
                ? Directory.EnumerateFiles(_path, "*" + ProjectExtension, SearchOption.AllDirectories).FirstOrDefault()
                  ?? throw new FileNotFoundException($"No {ProjectExtension} file is in {_path}.")
                : _path;

        /// <summary>
        /// Taking the full path first means a bare file name still yields its folder, not an empty
        /// string.
        /// </summary>
        public string ProjectDirectory => Path.GetDirectoryName(Path.GetFullPath(ProjectFilePath))!;

        /// <summary>Reads the project; on failure returns null and gives the error in <paramref name="exception"/>.</summary>
        public Project? ReadProject(ref Exception? exception)
        {
            try
            {
                // DeserializeObject returns null for text such as "null", and that is turned into
                // an error so the caller gets either a project or an exception.
                var project = JsonConvert.DeserializeObject<Project>(File.ReadAllText(ProjectFilePath))
                              ?? throw new InvalidDataException($"{ProjectFilePath} holds no project.");
                // Directory is set from where the file actually lies, after the JSON has been
                // read.
                project.Directory = ProjectDirectory;
                return project;
            }
            catch (Exception e)
            {
                // Every failure, including a missing file or bad JSON, is reported through the ref
                // argument instead of thrown; on success the argument is left as it was.
                exception = e;
                return null;
            }
        }

        public void SaveProject(Project project)
            => File.WriteAllText(ProjectFilePath, JsonConvert.SerializeObject(project, Formatting.Indented));

        /// <summary>The script a project starts with: its main file, else its first one.</summary>
        public string GetMainScriptPath(Project project)
        {
            // A project with several main files uses the first one. The file paths are relative to
            // the project directory.
            var file = project.Files.Find(f => f.IsMain) ?? project.Files.FirstOrDefault()
                       ?? throw new InvalidDataException($"The project {project.Name} has no script.");
            return Path.Combine(ProjectDirectory, file.Path);
        }

        public List<Parameter> ReadParametersFromFile(string scriptPath) => ReadScript(scriptPath).Parameters;

        public Script ReadScript(string scriptPath)
        {
            var json = JObject.Parse(File.ReadAllText(scriptPath));
            var script = new Script();
            // A missing Namespaces or Parameters section reads as empty, so a script that has only
            // Steps still loads.
            script.Namespaces.AddRange(json["Namespaces"]?.ToObject<List<string>>() ?? new List<string>());
            foreach (var p in json["Parameters"] ?? new JArray())
            {
                // A parameter without a Name fails the whole read. A missing Type means
                // System.Object, but a Type that can't be resolved also fails the read. A missing
                // RunnerType defaults to None.
                script.Parameters.Add(new Parameter
                {
                    Name = (string?)p["Name"] ?? throw new InvalidDataException($"A parameter in {scriptPath} has no name."),
                    Type = ResolveType((string?)p["Type"] ?? "System.Object")
                           ?? throw new InvalidDataException($"The type {p["Type"]} of parameter {p["Name"]} was not found."),
                    DefaultValueExpression = (string?)p["DefaultValueExpression"],
                    RunnerType = p["RunnerType"]?.ToObject<ScriptParameterType>() ?? ScriptParameterType.None
                });
            }

            // Top-level steps become children of script.Logic, and Renumber runs only after the
            // whole tree is in place.
            script.Logic.Insert(0, ReadSteps(json["Steps"]), false);
            script.Renumber();
            return script;
        }

        public void SaveScript(Script script, string scriptPath)
        {
            // The layout mirrors ReadScript: the same keys, types written with TypeName so
            // ResolveType can find them again, and RunnerType written as its enum name, which
            // ToObject parses back.
            var json = new JObject
            {
                ["Namespaces"] = JArray.FromObject(script.Namespaces),
                ["Parameters"] = new JArray(script.Parameters.Select(p => new JObject
                {
                    ["Name"] = p.Name,
                    ["Type"] = TypeName(p.Type),
                    ["DefaultValueExpression"] = p.DefaultValueExpression,
                    ["RunnerType"] = p.RunnerType.ToString()
                })),
                ["Steps"] = WriteSteps(script.Logic)
            };
            File.WriteAllText(scriptPath, json.ToString(Formatting.Indented));
        }

        /// <summary>The steps as the JSON text a script file keeps them in (the Studio's step clipboard).</summary>
        public static string WriteStepsText(IEnumerable<AbstractStep> steps) => new JArray(steps.Select(WriteStep)).ToString(Formatting.None);

        /// <summary>Steps read back from <see cref="WriteStepsText"/>, with new ids unless <paramref name="keepIds"/> (the Studio's undo).</summary>
        public static List<AbstractStep> ReadStepsText(string text, bool keepIds = false)
        {
            // ReadSteps skips array items that are not objects.
            var steps = ReadSteps(JArray.Parse(text)).ToList();
            // Flatten yields each step before its children, so every step at every depth gets a
            // fresh id. Pasting an If step with two children assigns three new ids. With keepIds
            // the filter passes nothing, so the saved ids stay.
            foreach (var step in steps.SelectMany(Flatten).Where(_ => !keepIds))
            {
                step.Id = Guid.NewGuid().ToString();
            }
            return steps;

            static IEnumerable<AbstractStep> Flatten(AbstractStep step) => step.Childs.SelectMany(Flatten).Prepend(step);
        }

        /// <summary>
        /// A missing key arrives as null and reads as no steps; ToList makes the steps be read
        /// once, here.
        /// </summary>
        private static IEnumerable<AbstractStep> ReadSteps(JToken? steps)
            => (steps ?? new JArray()).OfType<JObject>().Select(ReadStep).ToList();

        private static AbstractStep ReadStep(JObject json)
        {
            AbstractStep step;
            // Kind selects a comment step or a set step; anything else, including a missing Kind,
            // is read as an activity step named by Activity.
            switch ((string?)json["Kind"])
            {
                case "Comment":
                    step = new CommentStep { Text = (string?)json["Text"], IsCollapsed = (bool?)json["IsCollapsed"] ?? false };
                    break;
                case "Set":
                    step = new PropertySet { VariableName = (string?)json["Variable"], Expression = (string?)json["Expression"] };
                    break;
                default:
                    var typeName = (string?)json["Activity"] ?? string.Empty;
                    // An unknown type name, or a type that is not an Activity, keeps the raw JSON
                    // in an UnresolvedStep so that WriteStep can write it back.
                    if (ResolveType(typeName) is not { } type || !typeof(BR.Core.Activity).IsAssignableFrom(type))
                    {
                        step = new UnresolvedStep(typeName, json);
                        break;
                    }

                    // A missing Option gives a null option id.
                    var executable = new ExecutableStep(type) { SelectedOptionId = (int?)json["Option"] };
                    foreach (var property in json["Properties"]?.Children<JProperty>() ?? Enumerable.Empty<JProperty>())
                    {
                        // Saved properties that the activity type no longer declares are skipped.
                        var value = executable.PropertyValues.FirstOrDefault(v => v.PropertyName == property.Name);
                        if (value == null)
                        {
                            continue;
                        }

                        if (property.Value["Value"] is { } raw)
                        {
                            // An output's value is the name of the variable that receives it.
                            var valueType = value.Property.IsIn ? value.Property.Type : typeof(string);
                            // An explicit JSON null clears the value; otherwise the token is
                            // converted to the property's type, or to a string for an output.
                            value.SetValue(raw.Type == JTokenType.Null ? null : raw.ToObject(valueType), false);
                        }

                        // Expression and XPath settings are set even when absent, which makes them
                        // null.
                        value.SetExpression((string?)property.Value["Expression"], false);
                        value.SetXPathSettings(property.Value["XPath"]?.ToObject<XPathSettings>(), false);
                    }

                    step = executable;
                    break;
            }

            // Without an Id, the step keeps the id it was created with. Enabled defaults to true
            // and Breakpoint to false.
            step.Id = (string?)json["Id"] ?? step.Id;
            step.EnableStatus = (bool?)json["Enabled"] ?? true;
            step.HaveBreakPoint = (bool?)json["Breakpoint"] ?? false;
            if (json["Flowchart"] is JObject flowchart)
            {
                // A position needs both X and Y, and a size needs both Width and Height; a
                // half-written pair is ignored.
                if ((float?)flowchart["X"] is float x && (float?)flowchart["Y"] is float y)
                {
                    step.SetFlowchartStepPosition(new System.Numerics.Vector2(x, y), false);
                }

                if ((float?)flowchart["Width"] is float width && (float?)flowchart["Height"] is float height)
                {
                    step.SetFlowchartStepSize(width, height, false);
                }
            }

            // Children are read only for step kinds that allow them; a Childs array on any other
            // step is ignored.
            if (step.CanHasChilds)
            {
                step.Insert(0, ReadSteps(json["Childs"]), false);
            }

            return step;
        }

        private static JArray WriteSteps(AbstractStep parent) => new(parent.Childs.Select(WriteStep));

        private static JObject WriteStep(AbstractStep step)
        {
            // An unresolved step is written back as the exact JSON object it was read from, so
            // none of its current state is serialized.
            if (step is UnresolvedStep unresolved)
            {
                return unresolved.Data;
            }

            // Id comes first, ahead of the keys for each kind.
            var json = new JObject { ["Id"] = step.Id };
            switch (step)
            {
                case CommentStep comment:
                    json["Kind"] = "Comment";
                    json["Text"] = comment.Text;
                    json["IsCollapsed"] = comment.IsCollapsed;
                    break;
                case PropertySet set:
                    json["Kind"] = "Set";
                    json["Variable"] = set.VariableName;
                    json["Expression"] = set.Expression;
                    break;
                case ExecutableStep executable:
                    // An activity step gets no Kind key, which is what sends it to the default
                    // branch when it is read back.
                    json["Activity"] = TypeName(executable.ActivityType);
                    json["Option"] = executable.SelectedOptionId;
                    var properties = new JObject();
                    // Only properties that have a value, an expression or XPath settings are
                    // written; any other property reads back with the activity's default.
                    foreach (var value in executable.PropertyValues.Where(v => v.Value != null || v.Expression != null || v.XPathSettings != null))
                    {
                        var property = new JObject();
                        if (value.Value != null)
                        {
                            // Inputs are serialized in their own type and outputs as variable-name
                            // strings, which matches how ReadStep converts them.
                            property["Value"] = JToken.FromObject(value.Value);
                        }

                        if (value.Expression != null)
                        {
                            property["Expression"] = value.Expression;
                        }

                        if (value.XPathSettings != null)
                        {
                            property["XPath"] = JToken.FromObject(value.XPathSettings);
                        }

                        properties[value.PropertyName] = property;
                    }

                    json["Properties"] = properties;
                    break;
            }

            json["Enabled"] = step.EnableStatus;
            json["Breakpoint"] = step.HaveBreakPoint;
            // The Flowchart block is written only when a position or width is set, and the size
            // goes in only when both width and height are set.
            if (step.PositionOnFlowchart is not null || step.WidthOnFlowchart is not null)
            {
                var flowchart = new JObject();
                if (step.PositionOnFlowchart is { } position)
                {
                    flowchart["X"] = position.X;
                    flowchart["Y"] = position.Y;
                }

                if (step.WidthOnFlowchart is { } width && step.HeightOnFlowchart is { } height)
                {
                    flowchart["Width"] = width;
                    flowchart["Height"] = height;
                }

                json["Flowchart"] = flowchart;
            }

            if (step.CanHasChilds)
            {
                json["Childs"] = WriteSteps(step);
            }

            return json;
        }

        /// <summary>"Full.Name, Assembly", or the full name alone for the runtime's own types.</summary>
        private static string TypeName(Type type)
            => type.Assembly == typeof(object).Assembly ? type.FullName! : $"{type.FullName}, {type.Assembly.GetName().Name}";

        /// <summary>
        /// First tries Type.GetType on the assembly-qualified name. If that returns null or throws
        /// one of the listed errors, the part before the first comma is looked up in every loaded
        /// assembly and the first hit wins. For example, "Foo.Bar, Missing" resolves to a Foo.Bar
        /// loaded from any assembly.
        /// </summary>
        private static Type? ResolveType(string name)
        {
            try
            {
                if (Type.GetType(name) is { } type)
                {
                    return type;
                }
            }
            catch (Exception e) when (e is IOException or BadImageFormatException or ArgumentException)
            {
            }

            var fullName = name.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }
    }
}
