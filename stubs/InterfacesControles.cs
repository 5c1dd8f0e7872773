// Stand-in for the HMI host's control contracts: the host creates a control from a layout node,
// places it and asks it for its data needs through these interfaces.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Milavik.Collecteur;

namespace InterfacesControles
{
    public interface IIhmpXml
    {
        void LoadXml(XmlNode curNode, StringWriter strWr);
        string Hauteur { get; }
        string Largeur { get; }
        string PosX { get; }
        string PosY { get; }
        string AlignX { get; }
        string AlignY { get; }
        string IDRow { get; }
    }

    public interface IControlApi
    {
        IList<Condition> ListeConditions();
        IList<VariableDC> ListeVariablesDC();
        void UpdateConditions(List<Condition> passeAVrai, List<Condition> passeAFaux);
        void UpdateVariables(Dictionary<VariableDC, Evolution> _VariablesDCEvol);
        bool UseUpdateConditions();
        bool UseUpdateVariables();
    }

    public interface IControlApiOwnerCtrl
    {
        IControlApi GetControlApi();
    }

    public interface IPropertyControl
    {
        string GetLargeurControl();
        string GetHauteurControl();
        int GetWidthControl();
        int GetHeightControl();
        string GetIDRowControl();
        string GetAlignXControl();
        string GetPosXControl();
        string GetPosYControl();
        Control GetControl();
        string GetNameControl();
        void SetHeightControl(int valeur);
        void SetWidthControl(int valeur);
        void SetLocationControl(Point p);
        void SetPosZ();
    }
}
