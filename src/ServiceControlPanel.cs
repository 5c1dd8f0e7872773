/*
 * Shows one Windows service, named by the ServiceName attribute of an XML node, as a panel with a
 * state indicator, a start/stop button, a restart button and a message log, and drives that
 * service through WMI Win32_Service. LoadXml reads placement and the service name, builds the
 * child controls and hooks VisibleChanged. Each time the panel becomes visible it reads the
 * service state and, only if that read succeeds, wires the click handlers. Every action ends with
 * a fresh state read, which recolors the indicator, relabels the button, logs a line and sets
 * _StartMode, the flag that decides what the next press does. The WMI helpers share one rule: -1
 * means an exception was caught and logged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;

using Milavik.Collecteur;
using Milavik.Ihmp.Data;
using InterfacesControles;
using System.Management;

namespace Jalberex.Ihmp.LibrairieSysteme
{
    /// <summary>
    /// Implements the host interfaces with minimal behaviour: GetControlApi returns the panel
    /// itself, both Use... methods return false, the two update methods do nothing and the two list
    /// methods return null.
    /// </summary>
    public class ServiceControlPanel : System.Windows.Forms.UserControl, IPropertyControl, IControlApi, IIhmpXml, IControlApiOwnerCtrl
    {
        protected string _Hauteur;
        protected string _Largeur;
        protected string _PosX;
        protected string _PosY;
        protected string _AlignY;
        protected string _AlignX;
        protected string _IDRow;
        /// <summary>
        /// Short service name used to build every WMI object path; it must be loaded by LoadXml
        /// before any state read or command runs.
        /// </summary>
        protected string _NomService;
        /// <summary>
        /// True when the last successful state read saw "Running"; GestStartStop then stops the
        /// service, otherwise it starts it.
        /// </summary>
        protected bool _StartMode;
        #region Composants
        protected System.Windows.Forms.GroupBox _GBServiceCtrlPanel = new GroupBox();
        protected System.Windows.Forms.RichTextBox _TB_Message = new RichTextBox();
        protected System.Windows.Forms.Panel _PA_State = new Panel();
        protected System.Windows.Forms.Button _PB_Restart = new Button();
        protected System.Windows.Forms.Button _PB_StartStop = new Button();

        /// <summary>
        /// Takes the service name as text in LoadXml but is never added to the Controls collection.
        /// </summary>
        private Label _testLabel = new Label();

        #endregion Composants

        /// <summary>
        /// Write-only height: the Height setter also pushes the font from CalculFont onto the group
        /// box, both buttons and the label, so SetHeightControl goes through here.
        /// </summary>
        public int ValHeight
        {
            set
            {
                this.Height = value;
                this.Font = CalculFont(value);
                if (_GBServiceCtrlPanel != null) _GBServiceCtrlPanel.Font = this.Font;
                if (_PB_Restart != null) _PB_Restart.Font = this.Font;
                if (_PB_StartStop != null) _PB_StartStop.Font = this.Font;
                if (_testLabel != null) _testLabel.Font = this.Font;
                
            }
        }
        #region IControlApi Membres

        public IControlApi GetControlApi()
        {
            return this;
        }

        public System.Collections.Generic.IList<Condition> ListeConditions()
        {
            return null;
        }

        public System.Collections.Generic.IList<VariableDC> ListeVariablesDC()
        {
            return null;
        }

        public void UpdateConditions(System.Collections.Generic.List<Condition> passeAVrai, System.Collections.Generic.List<Condition> passeAFaux)
        {
        }

        public void UpdateVariables(System.Collections.Generic.Dictionary<VariableDC, Milavik.Collecteur.Evolution> _VariablesDCEvol)
        {
        }

        public bool UseUpdateConditions()
        {
            return false;
        }

        public bool UseUpdateVariables()
        {
            return false;
        }

        #endregion
        #region IIhmpXml Membres

        /// <summary>
        /// The IIhmpXml getters return the raw attribute strings from LoadXml, not live pixel
        /// values.
        /// </summary>
        public string Hauteur
        {
            get { return _Hauteur; }
        }

        public string Largeur
        {
            get { return _Largeur; }
        }

        public string PosX
        {
            get { return _PosX; }
        }

        public string PosY
        {
            get { return _PosY; }
        }

        public string AlignX
        {
            get { return _AlignX; }
        }

        public string AlignY
        {
            get { return _AlignY; }
        }

        public string IDRow
        {
            get { return _IDRow; }
        }

        #endregion
        
        
       /// <summary>
       /// Reads attributes from curNode and passes strWr into every ReadAttributeTextValue call.
       /// AlignX and AlignY are not read here.
       /// </summary>
       public void LoadXml(XmlNode curNode, StringWriter strWr)
        {
            _PosX = XmlDataTools.ReadAttributeTextValue(curNode, "PosX", strWr);
            _PosY = XmlDataTools.ReadAttributeTextValue(curNode, "PosY", strWr);
            _Hauteur = XmlDataTools.ReadAttributeTextValue(curNode, "Height", strWr);
            _Largeur = XmlDataTools.ReadAttributeTextValue(curNode, "Width", strWr);
            _IDRow = XmlDataTools.ReadAttributeTextValue(curNode, "Row", strWr);
            _NomService = XmlDataTools.ReadAttributeTextValue(curNode, "ServiceName", strWr);
            _testLabel.Text = _NomService;
            _testLabel.AutoSize = false;
            _testLabel.Width = this.Width;
            _testLabel.Location = new Point(0, 0);

            // Builds and attaches the child controls; the state colors and button label come
            // later, from the first state read.
            InitEnvironnement();

            // No WMI call runs while loading; the first one happens when the panel becomes
            // visible.
            this.VisibleChanged += new EventHandler(ServiceControlPanel_VisibleChanged);
            // Starts the message log empty.
            _TB_Message.Clear();            
       }

        /// <summary>
        /// Runs on every visibility change but acts only when the panel is shown.
        /// </summary>
        private void ServiceControlPanel_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                // A failed state read (-1) leaves the buttons and indicator unwired, so clicks do
                // nothing until a later showing reads the state successfully.
                if (fStateService() != -1)
                {
                    // Removing before adding keeps exactly one subscription per event, however
                    // many times the panel is shown.
                    _PB_Restart.Click -= new EventHandler(GestRestart);
                    _PB_StartStop.Click -= new EventHandler(GestStartStop);
                    _PA_State.MouseUp -= new MouseEventHandler(_PA_State_MouseUp);
                    _PB_Restart.Click += new EventHandler(GestRestart);
                    _PB_StartStop.Click += new EventHandler(GestStartStop);
                    _PA_State.MouseUp += new MouseEventHandler(_PA_State_MouseUp);
                }
                // The title is set on every showing; if the display-name read fails it ends with
                // an empty name.
                _GBServiceCtrlPanel.Text = "Service Control Panel : " + DisplayNameService();
            }
        }
        /// <summary>
        /// Clicking the colored indicator only refreshes it from the current service state.
        /// </summary>
        private void _PA_State_MouseUp(object sender, MouseEventArgs e)
        {
            fStateService();
        }
        private void GestStartStop(object sender, EventArgs e)
        {
            if (_StartMode)
            {
                // A result of 1 (service returned another code) still triggers the refresh; only
                // -1 skips it.
                if (fStopService()!= -1)
                {
                    fStateService();
                }
            }
            else
            {
                if (fStartService() != -1)
                {
                    fStateService();
                }
            }
        }
        /// <summary>
        /// A restart is a stop, a wait while the service is stop-pending, then a state read, then a
        /// start. The start runs only if the read returns 0, meaning anything other than "Running",
        /// so a stop that failed or threw ends the restart early.
        /// </summary>
        private void GestRestart(object sender, EventArgs e)
        {
            if (fStopService() != -1)
            {
                // StopService can return before the service has fully stopped, and a start sent
                // while it is still stop-pending is refused, so wait up to 30 s for the stop to end.
                try
                {
                    for (int i = 0; i < 300 && new ManagementObject("root\\CIMV2", "Win32_Service.Name='" + _NomService + "'", null).GetPropertyValue("State").ToString() == "Stop Pending"; i++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                catch (Exception)
                {
                    // A failed read ends the wait; the state read below logs it.
                }
                if (fStateService() == 0)
                {
                    if (fStartService() != -1)
                    {
                        fStateService();
                    }
                }
            }
        }
        /// <summary>
        /// Returns 0 when WMI answers 0 or 10, 1 for any other return value and -1 after logging an
        /// exception.
        /// </summary>
        private int fStartService()
        {
            int iReturnVal = -1;
            try
            {
                ManagementObject o = new ManagementObject("root\\CIMV2", "Win32_Service.Name='" + _NomService + "'", null); 
                // Execute Method "StartService"
                ManagementBaseObject m = o.InvokeMethod("StartService", null, null);

                if (m["ReturnValue"].ToString() == "0" || m["ReturnValue"].ToString() == "10") iReturnVal = 0; else iReturnVal = 1;
                return iReturnVal;
            }
            catch (Exception e)
            {
                fAddMessage("An error occured while trying to execute the WMI method: " + e.Message);
                return -1;
            }
        }
        /// <summary>
        /// Returns 0 when WMI answers 0 or 5, 1 for any other return value and -1 after logging an
        /// exception.
        /// </summary>
        private int fStopService()
        {
            int iReturnVal = -1;
            try
            {
                ManagementObject o = new ManagementObject("root\\CIMV2", "Win32_Service.Name='" + _NomService + "'", null); 
                // Execute Method "StopService"
                ManagementBaseObject m = o.InvokeMethod("StopService", null, null);

                if (m["ReturnValue"].ToString() == "0" || m["ReturnValue"].ToString() == "5") iReturnVal = 0; else iReturnVal = 1;
                return iReturnVal;
            }
            catch (Exception e)
            {
                fAddMessage("An error occured while trying to execute the WMI method: " + e.Message);
                return -1;
            }
        }
        /// <summary>
        /// Returns the DisplayName, or the short service name when that is empty, or "" after
        /// logging an exception.
        /// </summary>
        private string DisplayNameService()
        {
            try
            {
                ManagementObject o = new ManagementObject("root\\CIMV2", "Win32_Service.Name='" + _NomService +"'", null);
                object DisplayName = o.GetPropertyValue("DisplayName");
                if (DisplayName.ToString() != "")
                {
                    return DisplayName.ToString();
                }
                else
                {
                    return _NomService;
                }
            }
            catch (Exception e)
            {
                fAddMessage("An error occured while trying to execute the WMI property Display Name: " + e.Message);
                return "";
            }
        }
        /// <summary>
        /// Returns 1 for "Running" and 0 for every other state string, so a paused or start-pending
        /// service shows red with a START button.
        /// </summary>
        private int fStateService()
        {
            try
            {
                ManagementObject o = new ManagementObject("root\\CIMV2", "Win32_Service.Name='" + _NomService +"'", null);
                object State = o.GetPropertyValue("State");
                if (State.ToString() == "Running")
                {
                    _PA_State.BackColor = Color.Green;
                    _PB_StartStop.Text = "STOP";
                    fAddMessage("STARTED");
                    _StartMode = true;
                    return 1;
                }
                else
                {
                    _PA_State.BackColor = Color.Red;
                    _PB_StartStop.Text = "START";
                    fAddMessage("STOPPED");
                    _StartMode = false;
                    return 0;
                }
            }
            catch (Exception e)
            {
                fAddMessage("An error occured while trying to execute the WMI State: " + e.Message);
                return -1;
            }
        }
        
        /// <summary>
        /// Returns a new 6-point bold font on each call.
        /// </summary>
        private Font CalculFont(int HauteurControl)
        {
            return new Font("Microsoft Sans Serif", 6, FontStyle.Bold, GraphicsUnit.Point, 0);
        }
        /// <summary>
        /// GetLargeurControl and GetHauteurControl return the XML strings, while GetWidthControl
        /// and GetHeightControl return the current pixel size.
        /// </summary>
        public string GetLargeurControl()
        {
            return _Largeur;
        }
        public string GetHauteurControl()
        {
            return _Hauteur;
        }
        public int GetWidthControl()
        {
            return this.Width;
        }
        public int GetHeightControl()
        {
            return this.Height;
        }
        public string GetIDRowControl()
        {
            return _IDRow;
        }
        public string GetAlignXControl()
        {
            return _AlignX;
        }
        public string GetPosXControl()
        {
            return _PosX;
        }
        public string GetPosYControl()
        {
            return _PosY;
        }
        public Control GetControl()
        {
            return this;
        }
        /// <summary>
        /// Returns an empty name rather than the Name set in InitEnvironnement.
        /// </summary>
        public string GetNameControl()
        {
            return "";
        }
        /// <summary>
        /// Goes through ValHeight so the fonts follow the height; SetWidthControl changes only
        /// Width.
        /// </summary>
        public void SetHeightControl(int valeur)
        {
            this.ValHeight = valeur;
        }
        public void SetWidthControl(int valeur)
        {
            this.Width = valeur;
        }
        public void SetLocationControl(System.Drawing.Point p)
        {
            this.Location = p;
        }
        /// <summary>
        /// Raises the panel above its siblings in the parent's z-order.
        /// </summary>
        public void SetPosZ()
        {
            this.BringToFront();
        }

        /// <summary>
        /// Lays out the children at fixed pixel positions inside the group box. The box fills the
        /// panel, so its 255x22 size is overridden by the panel size.
        /// </summary>
        private void InitEnvironnement()
        {
            //
            // GBServiceCtrlPanel
            //
            this._GBServiceCtrlPanel.Location = new System.Drawing.Point(0, 0);
            _GBServiceCtrlPanel.Name = "GBServiceCtrlPanel";
            _GBServiceCtrlPanel.Size = new System.Drawing.Size(255, 22);
            _GBServiceCtrlPanel.TabIndex = 0;
            _GBServiceCtrlPanel.TabStop = false;
            _GBServiceCtrlPanel.Text = "Service Control Panel";
            // Docking to Fill lets the group box follow SetWidthControl and SetHeightControl.
            _GBServiceCtrlPanel.Dock = DockStyle.Fill;
            //
            // TB_Message
            //
            this._TB_Message.Location = new System.Drawing.Point(97, 50);
            this._TB_Message.Name = "TB_Message";
            this._TB_Message.Size = new System.Drawing.Size(146, 45);
            this._TB_Message.TabIndex = 3;
            // 
            // PA_State
            // 
            this._PA_State.Location = new System.Drawing.Point(121, 20);
            this._PA_State.Name = "PA_State";
            this._PA_State.Size = new System.Drawing.Size(94, 25);
            this._PA_State.TabIndex = 2;
            //
            // PB_Restart
            // 
            this._PB_Restart.Location = new System.Drawing.Point(17, 56);
            this._PB_Restart.Name = "PB_Restart";
            this._PB_Restart.Size = new System.Drawing.Size(64, 30);
            this._PB_Restart.TabIndex = 1;
            this._PB_Restart.Text = "Restart";
            this._PB_Restart.UseVisualStyleBackColor = true;
            // 
            // PB_StartStop
            // 
            this._PB_StartStop.Location = new System.Drawing.Point(17, 20);
            this._PB_StartStop.Name = "PB_StartStop";
            this._PB_StartStop.Size = new System.Drawing.Size(64, 30);
            this._PB_StartStop.TabIndex = 0;
            this._PB_StartStop.Text = "StartStop";
            this._PB_StartStop.UseVisualStyleBackColor = true;

            // The group box is added to the panel first, then the four children are added to the
            // group box, so their locations are relative to the box.
            this.Controls.Add(this._GBServiceCtrlPanel);
            _GBServiceCtrlPanel.Controls.Add(this._PB_StartStop);
            _GBServiceCtrlPanel.Controls.Add(this._PB_Restart);
            _GBServiceCtrlPanel.Controls.Add(this._PA_State);
            _GBServiceCtrlPanel.Controls.Add(this._TB_Message);
            this.Name = "ServiceControlPanel";
        }

        /// <summary>
        /// Adds the message as a new line. For example, an empty log plus "STOPPED" gives
        /// "STOPPED"; adding "STARTED" then gives "STOPPED\r\nSTARTED".
        /// </summary>
        private void fAddMessage(string Message)
        {
            // The check keeps the first message from starting with a blank line.
            if (_TB_Message.Text != "")
            {
                _TB_Message.Text = _TB_Message.Text +"\r\n" + Message;
            }
            else
            {
                _TB_Message.Text = Message;
            }
        }
    }
}
