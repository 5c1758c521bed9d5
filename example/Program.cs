// The ribbon host's part, and no more: the ribbon loads GarreBex, a drawing opens, the program goes
// idle, a ribbon control changes the current layer, a system variable changes, idle again. Prints
// what changed in the drawing and the messages that the hub sent to the ribbon, in order.
using System;
using System.IO;
using System.Linq;
using GarreBex;
using ZwRibbonBase;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;

static class Program
{
    static void Main()
    {
        // The ribbon loads: its resources for the language, then the hub.
        new SupportResourceUtil(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"));
        ZwDocNet hub = new ZwDocNet();

        Document doc = Application.DocumentManager.Open("plan.dwg", Drawing());
        Database db = doc.Database;
        ZwLayerNet layers = new ZwLayerNet();
        Console.WriteLine("Opened {0}: layers {1}; linetypes {2}; current layer {3}", doc.Name,
            string.Join(", ", Utilities.GetCurrentFilteredLayerList(db).Select(layers.GetLayerNameByLayerId)),
            string.Join(", ", new ZwLineTypeNet().GetAllLineTypesFromDb().Select(l => l.LtypeName)),
            layers.GetLayerNameByLayerId(layers.GetCurrentLayerId()));
        Idle("first idle");

        LayerInfo walls = new LayerInfo { ObjectId = ((LayerTable)db.LayerTableId.Open(OpenMode.ForRead))["Walls"] };
        Console.WriteLine("ZwLayerNet.SetLayer(Walls): {0}; current layer {1}", layers.SetLayer(walls), layers.GetLayerNameByLayerId(layers.GetCurrentLayerId()));
        ZwDocNet.SetSysVar("TEXTSIZE", 5.0);
        Console.WriteLine("TEXTSIZE set: the text size control shows {0}", new ZwFontSizeNet().GetDisplayTextSize());
        Idle("idle after the changes");
        hub.unRegCtxReactor();
    }

    static void Idle(string title)
    {
        ZwWpfHelp.m_MsgCenter.Sent.Clear();
        Application.RaiseIdle();
        Console.WriteLine("Hub messages, {0}:", title);
        foreach (CWpfMessage message in ZwWpfHelp.m_MsgCenter.Sent)
        {
            Console.WriteLine("  {0}{1}", message.Type, message.WParam == null ? "" : " " + message.WParam);
        }
    }

    // Layers Walls, Doors (locked) and Hidden (frozen), a dashed linetype, a text style, a dimension,
    // table and multileader style, and a few entities on those layers.
    static Database Drawing()
    {
        Database db = new Database();
        LayerTable layers = (LayerTable)db.LayerTableId.Open(OpenMode.ForWrite);
        ObjectId walls = layers.Add(new LayerTableRecord { Name = "Walls", LinetypeObjectId = db.ContinuousLinetype });
        ObjectId doors = layers.Add(new LayerTableRecord { Name = "Doors", IsLocked = true, LinetypeObjectId = db.ContinuousLinetype });
        layers.Add(new LayerTableRecord { Name = "Hidden", IsFrozen = true, LinetypeObjectId = db.ContinuousLinetype });
        ((LinetypeTable)db.LinetypeTableId.Open(OpenMode.ForWrite)).Add(new LinetypeTableRecord { Name = "DASHED" });
        ObjectId notes = ((TextStyleTable)db.TextStyleTableId.Open(OpenMode.ForWrite)).Add(new TextStyleTableRecord { Name = "Notes", TextSize = 3.5 });
        ObjectId arch = ((DimStyleTable)db.DimStyleTableId.Open(OpenMode.ForWrite)).Add(new DimStyleTableRecord { Name = "Arch" });
        ((DBDictionary)db.TableStyleDictionaryId.Open(OpenMode.ForWrite)).SetAt("Schedule", new TableStyle());
        ((DBDictionary)db.MLeaderStyleDictionaryId.Open(OpenMode.ForWrite)).SetAt("Callout", new MLeaderStyle());
        db.AppendEntity(new Line { LayerId = walls });
        db.AppendEntity(new Dimension { LayerId = walls, DimensionStyle = arch });
        db.AppendEntity(new Line { LayerId = doors });
        db.AppendEntity(new DBText { LayerId = walls, TextStyleId = notes });
        return db;
    }
}
