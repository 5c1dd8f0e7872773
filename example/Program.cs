// Example host: stands in for the HMI host. It loads one ServiceControlPanel per element of a
// layout file, places it from what the panel read, and shows them all on one form.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Jalberex.Ihmp.LibrairieSysteme;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        XmlDocument layout = new XmlDocument();
        layout.Load(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "layout.xml"));
        Form form = new Form();
        form.AutoSize = true;
        foreach (XmlNode node in layout.DocumentElement.SelectNodes("*"))
        {
            ServiceControlPanel panel = new ServiceControlPanel();
            StringWriter strWr = new StringWriter();
            panel.LoadXml(node, strWr);
            Console.Write(strWr.ToString());
            panel.SetLocationControl(new Point(int.Parse(panel.GetPosXControl()), int.Parse(panel.GetPosYControl())));
            panel.SetWidthControl(int.Parse(panel.GetLargeurControl()));
            panel.SetHeightControl(int.Parse(panel.GetHauteurControl()));
            form.Controls.Add(panel.GetControl());
            panel.SetPosZ();
        }
        Application.Run(form);
    }
}
