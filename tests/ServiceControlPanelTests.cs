/*
 * Tests drive a ServiceControlPanel against services.txt, the file that System.Management's
 * ManagementObject reads and writes as its service table, and check its colours, button texts,
 * message log and title. The constructor writes the same table before each test, and parallel runs
 * are turned off because every test shares that one file. Load, Show and Child build a layout
 * node, put the panel on a shown form and fetch its named child controls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Jalberex.Ihmp.LibrairieSysteme;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ServiceControlPanelTests : IDisposable
{
    /// <summary>
    /// Spooler and Slow start Running, W32Time and NoDisplay Stopped; NoDisplay has an empty
    /// display name, and Slow's fourth field makes a stop leave it Stop Pending until 300 ms after
    /// the file was last written.
    /// </summary>
    private const string Table = "Spooler;Print Spooler;Running\nW32Time;Windows Time;Stopped\nNoDisplay;;Stopped\nSlow;Slow Service;Running;300\n";
    /// <summary>
    /// Expected back as PosX 5, PosY 6, Hauteur 105, Largeur 260 and IDRow 2, so Height maps to
    /// Hauteur and Width to Largeur.
    /// </summary>
    private const string Placement = "PosX='5' PosY='6' Height='105' Width='260' Row='2'";
    private readonly Form _Form = new Form();
    private readonly ServiceControlPanel _Panel = new ServiceControlPanel();

    public ServiceControlPanelTests()
    {
        // Runs before each test, so a state changed by a click in one test never reaches the next.
        File.WriteAllText(TablePath, Table);
    }

    public void Dispose()
    {
        _Form.Dispose();
    }

    private static string TablePath
    {
        get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services.txt"); }
    }

    private string Load(string attributes)
    {
        XmlDocument layout = new XmlDocument();
        // The panel reads one element holding only the given attributes; the returned text is what
        // it reported, and it is empty when no attribute is missing.
        layout.LoadXml("<ServiceControlPanel " + attributes + " />");
        StringWriter strWr = new StringWriter();
        _Panel.LoadXml(layout.DocumentElement, strWr);
        return strWr.ToString();
    }

    private void Show(string serviceName)
    {
        Load(Placement + " ServiceName='" + serviceName + "'");
        _Form.Controls.Add(_Panel.GetControl());
        _Form.Show();
    }

    private T Child<T>(string name) where T : Control
    {
        // Searches the panel's whole control tree and takes the first match; a name with no
        // control throws here.
        return (T)_Panel.Controls.Find(name, true)[0];
    }

    /// <summary>
    /// Each logged state is one line, so several events read as lines joined by \r\n.
    /// </summary>
    private string Log { get { return Child<RichTextBox>("TB_Message").Text; } }

    [Fact]
    public void LoadXmlReadsPlacementAndReportsMissingAttributes()
    {
        Assert.Equal("", Load(Placement + " ServiceName='Spooler'"));
        Assert.Equal(new[] { "5", "6", "105", "260", "2" },
            new[] { _Panel.GetPosXControl(), _Panel.GetPosYControl(), _Panel.GetHauteurControl(), _Panel.GetLargeurControl(), _Panel.GetIDRowControl() });
        Assert.Equal(new[] { "5", "6", "105", "260", "2" }, new[] { _Panel.PosX, _Panel.PosY, _Panel.Hauteur, _Panel.Largeur, _Panel.IDRow });

        // With ServiceName left out, the report must name that attribute.
        Assert.Contains("ServiceName", Load(Placement));
    }

    [Fact]
    public void SetHeightControlSizesPanelAndSetsBoldFont()
    {
        Show("Spooler");
        _Panel.SetHeightControl(80);
        Assert.Equal(80, _Panel.Height);
        foreach (string name in new[] { "PB_StartStop", "PB_Restart" })
        {
            Assert.Equal(6f, Child<Button>(name).Font.SizeInPoints);
            Assert.True(Child<Button>(name).Font.Bold);
        }
    }

    /// <summary>
    /// Spooler runs, so the panel shows green and offers STOP; NoDisplay has no display name, so
    /// the title falls back to the service name.
    /// </summary>
    [Theory]
    [InlineData("Spooler", "Green", "STOP", "STARTED", "Service Control Panel : Print Spooler")]
    [InlineData("NoDisplay", "Red", "START", "STOPPED", "Service Control Panel : NoDisplay")]
    public void ShowReadsStateAndTitle(string service, string colour, string button, string log, string title)
    {
        Show(service);
        Assert.Equal(Color.FromName(colour), Child<Panel>("PA_State").BackColor);
        Assert.Equal(button, Child<Button>("PB_StartStop").Text);
        Assert.Equal(log, Log);
        Assert.Equal(title, Child<GroupBox>("GBServiceCtrlPanel").Text);
    }

    [Fact]
    public void ShowingAgainKeepsTitleWithDisplayNameOnce()
    {
        Show("Spooler");
        // Hiding and showing again must not add the display name to the title a second time.
        _Panel.Visible = false;
        _Panel.Visible = true;
        Assert.Equal("Service Control Panel : Print Spooler", Child<GroupBox>("GBServiceCtrlPanel").Text);
    }

    [Fact]
    public void StartStopButtonTogglesService()
    {
        Show("Spooler");
        // The first click stops Spooler and the second starts it again; the log keeps the STARTED
        // line from showing.
        Child<Button>("PB_StartStop").PerformClick();
        Assert.Contains("Spooler;Print Spooler;Stopped", File.ReadAllText(TablePath));
        Assert.Equal("START", Child<Button>("PB_StartStop").Text);
        Child<Button>("PB_StartStop").PerformClick();
        Assert.Equal(Color.Green, Child<Panel>("PA_State").BackColor);
        Assert.Equal("STARTED\r\nSTOPPED\r\nSTARTED", Log);
    }

    [Theory]
    [InlineData("Spooler;Print Spooler;Running")]
    [InlineData("Slow;Slow Service;Running;300")]
    public void RestartStopsThenStarts(string service)
    {
        // For Slow, StopService leaves Stop Pending and StartService returns 10 until 300 ms have
        // passed, so the final Running row proves the start followed a finished stop.
        Show(service.Split(';')[0]);
        Child<Button>("PB_Restart").PerformClick();
        Assert.Equal("STARTED\r\nSTOPPED\r\nSTARTED", Log);
        Assert.Contains(service, File.ReadAllText(TablePath));
    }

    [Fact]
    public void IndicatorClickRereadsOutsideChange()
    {
        Show("Spooler");
        // Changes the table outside the panel, which has already shown Spooler as running.
        File.WriteAllText(TablePath, Table.Replace("Print Spooler;Running", "Print Spooler;Stopped"));
        Panel indicator = Child<Panel>("PA_State");
        // OnMouseUp is protected, so reflection sends a left mouse-up to the indicator, which must
        // then read the stopped state again.
        typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(indicator, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
        Assert.Equal(Color.Red, indicator.BackColor);
        Assert.Equal("STARTED\r\nSTOPPED", Log);
    }

    [Fact]
    public void UnknownServiceLogsErrorAndLeavesButtonsInert()
    {
        // The table has no Missing row, so the lookup throws Not found; afterwards, neither button
        // may add anything to the log.
        Show("Missing");
        Assert.StartsWith("An error occured while trying to execute the WMI State: Not found", Log);
        Assert.Equal("Service Control Panel : ", Child<GroupBox>("GBServiceCtrlPanel").Text);
        string log = Log;
        Child<Button>("PB_StartStop").PerformClick();
        Child<Button>("PB_Restart").PerformClick();
        Assert.Equal(log, Log);
    }
}
