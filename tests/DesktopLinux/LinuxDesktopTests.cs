using System.Diagnostics;
using System.Drawing;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.Loader;
using Activities.Desktop.Core;
using Activities.Desktop.Linux.Core;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using BR.Core;
using BR.Enums;
using CitrixAgent;
using CitrixVisualProvider;
using Desktop.Core.Input;
using EVVIVIO.X11;
using Highlighter.Avalonia;
using Splat;
using VisualProvider;

namespace Tests.DesktopLinux;

/// <summary>The Linux desktop provider against GTK's widget factory on a live accessibility bus.</summary>
[Collection("Desktop session")]
public class LinuxDesktopTests(DesktopSession session)
{
    /// <summary>
    /// Prefixed to every search, so matches from other applications on the bus are excluded.
    /// </summary>
    private const string App = "/application[@Name = 'gtk3-widget-factory']";
    /// <summary>
    /// Bit positions in a state array, read by Has: 4 gives mask 16 in word 0.
    /// </summary>
    private const uint Checked = 4;
    /// <summary>
    /// 12 gives mask 4096 (1 &lt;&lt; 12) in word 0.
    /// </summary>
    private const uint Focused = 12;

    private LinuxVisualProvider Provider => session.Provider;

    /// <summary>
    /// Cast throws InvalidCastException if the provider returns an element of another kind.
    /// </summary>
    private async Task<LinuxUIElement[]> FindAsync(string xpath)
        => (await Provider.GetElementsByXPathAsync(App + xpath)).Cast<LinuxUIElement>().ToArray();

    /// <summary>The enabled check box of the widget factory.</summary>
    private async Task<LinuxUIElement> CheckBoxAsync() => (await FindAsync("//check_box[@Index = '14']")).Single();

    /// <summary>
    /// state / 32 picks the 32-bit word and state % 32 picks the bit. For example, 12 is bit 12 of
    /// word 0, and 33 would be bit 1 of word 1. The array must reach that word, or indexing throws.
    /// </summary>
    private static bool Has(uint[] states, uint state) => (states[state / 32] & (1u << (int)(state % 32))) != 0;

    /// <summary>
    /// Blocks until xdotool exits, so the pointer move or click has been sent before the caller
    /// goes on.
    /// </summary>
    private static void XDoTool(string arguments) => Process.Start("xdotool", arguments)!.WaitForExit();

    [Fact]
    public async Task Applications_are_the_tree_roots_and_an_element_has_children_parent_and_an_xpath()
    {
        var root = (await session.RootAsync())!;
        var frame = (LinuxUIElement)root.GetChildElements().First();
        var checkBox = await CheckBoxAsync();

        Assert.Equal("frame", frame.RoleName);
        Assert.Equal(root, frame.GetParent());
        Assert.Equal(frame, await checkBox.GetMainFrameAsync());
        var xpath = checkBox.GetXPathToElement();
        // Built paths pin each level with @Name and @Index, and the application level uses Index
        // -1.
        Assert.StartsWith("/application[@Name='gtk3-widget-factory' and @Index='-1']/frame[@Index='0']/", xpath);
        Assert.EndsWith("/check_box[@Name='checkbutton' and @Index='14']", xpath);
    }

    [Fact]
    public async Task Elements_are_found_by_xpath_and_go_through_xpath_settings_and_back()
    {
        var checkBoxes = await FindAsync("//check_box");
        var checkBox = await CheckBoxAsync();

        Assert.Contains(checkBox, checkBoxes);
        // An XPath step written check_box is expected to match elements whose RoleName is "check
        // box", with a space.
        Assert.True(checkBoxes.Length > 1 && checkBoxes.All(b => b.RoleName == "check box"));
        // Round trip: the element's own XPath must find exactly that element again.
        Assert.Equal(checkBox, Assert.Single(await Provider.GetElementsByXPathAsync(checkBox.GetXPathToElement())));

        var settings = Provider.ConvertElementDataToXPath(Provider.GetVisualElementData(checkBox))!;
        Assert.Contains("@Name = 'checkbutton'", settings.XPath);
        Assert.Equal(checkBox, await Provider.GetElementByXPathAsync(settings.XPath));
        // The first four bytes of the screenshot must match the start of the PNG signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Convert.FromBase64String(settings.ScreenShotBase64!)[..4]);
        // A query with no match gives null instead of throwing.
        Assert.Null(await Provider.GetElementByXPathAsync(App + "//check_box[@Name = 'none']"));
    }

    [Fact]
    public async Task A_child_step_after_a_descendant_step_finds_its_elements_and_a_table_column_its_cells()
    {
        // The widget factory's tree view lists its cells flat under the table, four to a row.
        var names = await FindAsync("//table/table_cell[@Index mod 4 = 2]").WaitAsync(TimeSpan.FromSeconds(60));
        Assert.Equal(["Andrea", "Otto", "Orville", "Benjamin"], names.Select(c => c.GetText()));
    }

    [Fact]
    public async Task Click_toggles_a_check_box_once_and_focus_does_not_click()
    {
        var checkBox = await CheckBoxAsync();
        var before = Has(await checkBox.GetStateAsync(), Checked);

        // The application runs actions when it is idle, so the states are read a little later.
        checkBox.Click();
        await Task.Delay(500);
        // The check box is found again before reading, so each read gets the state as it is after
        // the delay.
        var afterClick = await (await CheckBoxAsync()).GetStateAsync();
        checkBox.Focus();
        await Task.Delay(500);
        var afterFocus = await (await CheckBoxAsync()).GetStateAsync();

        Assert.NotEqual(before, Has(afterClick, Checked));
        Assert.True(Has(afterFocus, Focused));
        // The checked bit must be the same after focusing as after clicking, which shows Focus did
        // not click.
        Assert.Equal(Has(afterClick, Checked), Has(afterFocus, Checked));
    }

    [Fact]
    public async Task Text_is_entered_and_read_back()
    {
        var entry = (await FindAsync("//text[@Index = '2']")).First();

        entry.EnterText("robot ");

        // StartsWith allows for text the entry already held after the typed text.
        Assert.StartsWith("robot ", entry.GetText());
        Assert.Equal("checkbutton", (await CheckBoxAsync()).GetText());
    }

    [Fact]
    public async Task Enabled_and_off_screen_states_are_read_from_the_state_bits()
    {
        var boxes = await FindAsync("//check_box");
        var hiddenMenu = (await FindAsync("//menu")).First();

        Assert.True(boxes.Single(b => b.Index == "14").IsEnabled);
        // Index 14 is the enabled check box, and index 10 is expected to be disabled.
        Assert.False(boxes.Single(b => b.Index == "10").IsEnabled);
        Assert.False(boxes.Single(b => b.Index == "14").IsOffScreen);
        Assert.True(hiddenMenu.IsOffScreen);
    }

    [Fact]
    public async Task Hover_moves_the_pointer_to_the_element_and_the_rectangle_is_on_its_window()
    {
        var checkBox = await CheckBoxAsync();
        var rect = checkBox.GetRectangle();
        using var display = XLib.XOpenDisplay();
        var window = checkBox.XWindow.GetVisibleGeometry(display, XLib.XDefaultRootWindow(display));
        // The subscription is made before HoverOn, so the move is not missed. The 300 ms delay
        // gives the hook time to start. Only a move to exactly the rectangle's top-left corner
        // completes it.
        var hooks = Locator.Current.GetService<IHookEventListener>()!;
        var moved = hooks.MouseMove.FirstAsync(e => e.Location == rect.Location).ToTask();
        await Task.Delay(300);

        checkBox.HoverOn();

        await moved.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.True(rect.Width > 0 && rect.Height > 0);
        // The element's rectangle must lie inside the visible geometry of its X window, measured
        // against the root window.
        Assert.True(window.Contains(rect));
    }

    [AvaloniaFact]
    public async Task Highlight_frames_the_element_with_its_role()
    {
        var highlighter = new ElementHighlighter();
        // Registered in Splat's locator so the element's Highlight call uses this highlighter,
        // whose Window the test can read.
        Locator.CurrentMutable.RegisterConstant<IHighliter>(highlighter);
        var checkBox = await CheckBoxAsync();

        checkBox.Highlight(200);
        // Headless Avalonia runs queued UI work only when asked, so RunJobs makes the frame window
        // appear.
        Dispatcher.UIThread.RunJobs();
        var frame = highlighter.Window!;
        var rect = checkBox.GetRectangle();

        Assert.Equal(new Avalonia.PixelPoint(rect.X, rect.Y), frame.Position);
        Assert.Equal(rect.Width, frame.Width);
        // 500 ms is longer than the 200 ms highlight, so the frame should be gone once the queued
        // jobs run.
        await Task.Delay(500);
        Dispatcher.UIThread.RunJobs();
        Assert.Null(highlighter.Window);
    }

    [Fact]
    public async Task Accessibility_is_switched_on_at_first_use_and_a_missing_variable_is_reported()
    {
        // Switches accessibility off, so a freshly loaded provider has to switch it back on. The
        // next Get checks for "boolean true".
        DBusSend("org.freedesktop.DBus.Properties.Set string:org.a11y.Status string:IsEnabled variant:boolean:false");

        await FreshRootsAsync();

        Assert.Contains("boolean true", DBusSend("org.freedesktop.DBus.Properties.Get string:org.a11y.Status string:IsEnabled"));
        Environment.SetEnvironmentVariable("QT_ACCESSIBILITY", null);
        try
        {
            // Matched by type name rather than by type. The message must end with the setting to
            // add, QT_ACCESSIBILITY=1.
            var error = await Assert.ThrowsAnyAsync<Exception>(FreshRootsAsync);
            Assert.Equal("EnvironmentNotConfiguredException", error.GetType().Name);
            Assert.EndsWith("QT_ACCESSIBILITY=1", error.Message);
        }
        finally
        {
            // Restored in finally so later tests in the shared session still see the variable.
            Environment.SetEnvironmentVariable("QT_ACCESSIBILITY", "1");
        }
    }

    [Fact]
    public async Task Picking_highlights_the_element_under_the_pointer_and_a_click_returns_its_xpath()
    {
        var checkBox = await CheckBoxAsync();
        var center = Center(checkBox.GetRectangle());
        var highlighted = new List<IVisualElement>();
        Provider.ElementHighlighted += (_, e) => highlighted.Add(e);

        // The pick starts before the pointer moves, and PickAsync waits for it to be ready.
        var pick = Provider.SelectElementAsync(new ElementSelectorOptions());
        var data = await PickAsync(pick, center, "click 1");

        Assert.Equal(checkBox.GetXPathToElement(), data!.XPath);
        Assert.Contains(checkBox, highlighted);
        Assert.NotEmpty(Convert.FromBase64String(data.ScreenShotBase64));
    }

    [Fact]
    public async Task Escape_cancels_a_pick_made_through_the_citrix_agent()
    {
        var center = Center((await CheckBoxAsync()).GetRectangle());
        await using var agent = new CitrixAgentStandIn();
        // Registers the local agent's address so the Citrix provider sends its picks to it.
        CitrixAgentStandIn.RegisterClient(agent.Address);
        var remote = new CitrixVisualProvider<LinuxVisualProvider>();

        var picked = await PickAsync(remote.SelectElementAsync(new ElementSelectorOptions()), center, "click 1");
        // Escape is expected to end the pick with null instead of an element.
        var cancelled = await PickAsync(remote.SelectElementAsync(new ElementSelectorOptions()), center, "key Escape");

        Assert.EndsWith("/check_box[@Name='checkbutton' and @Index='14']", picked!.XPath);
        Assert.Null(cancelled);
    }

    /// <summary>
    /// Integer division rounds down: X 100 and width 15 give a centre X of 107.
    /// </summary>
    private static Point Center(Rectangle rect) => new(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

    /// <summary>Moves the pointer onto a point, waits for the pick to take it, then clicks or types.</summary>
    private static async Task<VisualElementData?> PickAsync(Task<VisualElementData?> pick, Point point, string finish)
    {
        // The first delay lets the pick start. Moving 5 pixels left and then onto the point makes
        // a motion event even if the pointer is already there. The 1.5 s wait leaves time for the
        // element to be highlighted before the click or key ends the pick.
        await Task.Delay(500);
        XDoTool($"mousemove {point.X - 5} {point.Y}");
        await Task.Delay(200);
        XDoTool($"mousemove {point.X} {point.Y}");
        await Task.Delay(1500);
        XDoTool(finish);
        return await pick.WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// The roots from a new load of the provider's assembly, which has none of the connection that
    /// the one in use keeps for the process.
    /// </summary>
    private static async Task FreshRootsAsync()
    {
        // A new collectible load context loads the assembly a second time, so its static state,
        // including the connection, starts empty. Reflection is needed because types from that
        // context are not the compile-time LinuxVisualProvider. The cast to IDisposable works
        // because that interface comes from the shared core library.
        var assembly = new AssemblyLoadContext("fresh provider", true).LoadFromAssemblyPath(typeof(LinuxVisualProvider).Assembly.Location);
        var type = assembly.GetType(typeof(LinuxVisualProvider).FullName!)!;
        using var provider = (IDisposable)Activator.CreateInstance(type)!;
        await (Task)type.GetMethod(nameof(LinuxVisualProvider.GetVisualTreeRootsAsync))!.Invoke(provider, [CancellationToken.None])!;
    }

    private static string DBusSend(string call)
    {
        // Asks the session bus's org.a11y.Bus service and prints the reply. Standard output is
        // read to the end before WaitForExit, so a full pipe cannot block the child.
        var process = Process.Start(new ProcessStartInfo("dbus-send",
            $"--session --print-reply --dest=org.a11y.Bus /org/a11y/bus {call}") { RedirectStandardOutput = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}
