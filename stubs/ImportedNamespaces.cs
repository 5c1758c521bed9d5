// Stand-in for the host: namespaces of the CAD program's API that src/ imports without using a
// member from them. Compiled into GarreBex itself, since an empty namespace does not survive in
// an assembly's metadata.
namespace ZwSoft.ZwCAD.Geometry { }
namespace ZwSoft.ZwCAD.GraphicsInterface { }
namespace ZwSoft.ZwCAD.PlottingServices { }
