// Stand-in for the host (ZwCAD's managed API): its error type, class descriptors, graphics views
// and colour dialog, as GarreBex calls them. The display itself is not rebuilt.
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZwSoft.ZwCAD.Runtime
{
    public enum ErrorStatus
    {
        NullObjectId,
        WrongDatabase,
        KeyNotFound,
        OnLockedLayer,
        NotOpen
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus)
            : base(errorStatus.ToString())
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; private set; }
    }

    public class RXClass
    {
        public RXClass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace ZwSoft.ZwCAD.GraphicsSystem
{
    public enum RenderMode
    {
        Optimized2D = 0,
        Wireframe = 1,
        HiddenLine = 3,
        FlatShaded,
        GouraudShaded,
        FlatShadedWithWireframe,
        GouraudShadedWithWireframe
    }

    // A viewport's view; perspective follows the PERSPECTIVE system variable.
    public class View
    {
        public RenderMode Mode { get; set; }

        public bool IsPerspective
        {
            get { return System.Convert.ToInt32(ApplicationServices.Application.GetSystemVariable("PERSPECTIVE")) != 0; }
        }
    }

    // One view per viewport number (CVPORT) of a document.
    public class Manager
    {
        readonly Dictionary<int, View> views = new Dictionary<int, View>();

        public View GetCurrentZcGsView(int viewportNumber)
        {
            View view;
            if (!views.TryGetValue(viewportNumber, out view))
            {
                views[viewportNumber] = view = new View();
            }
            return view;
        }
    }
}

namespace ZwSoft.ZwCAD.Windows
{
    // The host's colour dialog: a plain modal WinForms dialog that picks an index colour
    // (0 ByBlock and 256 ByLayer when they are offered).
    public class ColorDialog : Form
    {
        readonly NumericUpDown index = new NumericUpDown { Left = 10, Top = 10, Width = 80 };

        public ColorDialog()
        {
            Text = "Select Color";
            Width = 220;
            Height = 110;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 100, Top = 8 };
            Controls.Add(index);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public bool IncludeByBlockByLayer { get; set; }

        public Colors.Color Color { get; set; }

        protected override void OnShown(System.EventArgs e)
        {
            index.Minimum = IncludeByBlockByLayer ? 0 : 1;
            index.Maximum = IncludeByBlockByLayer ? 256 : 255;
            index.Value = Color == null || Color.ColorIndex < index.Minimum || Color.ColorIndex > index.Maximum ? 7 : Color.ColorIndex;
            base.OnShown(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                Color = Colors.Color.FromColorIndex(Colors.ColorMethod.None, (short)index.Value);
            }
            base.OnFormClosed(e);
        }
    }
}
